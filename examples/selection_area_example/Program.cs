using System;
using GfxConvert;

// A selection area that reports each change of its rectangle.
class Program : ISelectionAreaChange
{
    public void changed()
    {
        Console.WriteLine("selection changed");
    }

    static void Main()
    {
        var area = new SelectionArea(new Program());
        area.set(8, 8, 32, 16);
        float x, y, w, h;
        area.get(2.0f, out x, out y, out w, out h);
        Console.WriteLine("at zoom 2: {0},{1} {2}x{3}", x, y, w, h);
    }
}
