using System;
using System.Linq;


namespace xcore_tools {
    public class PreprocessorMacro {
        // one counter shared by all macros
        private static ulong m_loopCounter;

        public string name;
        public string[] args { get; set; }
        public string text { get; set; }

        public PreprocessorMacro(string iname, string[] iargs, string itext) {
            name = iname;
            args = iargs;
            text = itext;
        }

        public string[] resolve(string[] iargs) {
            string _text = text;
            // Parameters are replaced in declaration order by plain text substitution. A parameter
            // name that appears inside another name or argument is replaced there too.
            if (args != null) {
                if (iargs.Count() != args.Count()) {
                    throw new Exception("Error at preprocessor macro resolving, argument count is not equal to definition at macro name '" + name + "'");
                }
                for (int i = 0; i < iargs.Count(); i++) {
                    string searchFor = args[i];
                    string replaceWith = iargs[i];
                    _text = _text.Replace(searchFor, replaceWith);
                }
            }
            // Every '@' becomes the current counter value, which gives labels that are unique per
            // expansion. The counter advances on every resolve.
            _text = _text.Replace("@", "" + m_loopCounter);
            m_loopCounter++;
            return _text.Split(new Char[] {'\n'});
        }
    }
}
