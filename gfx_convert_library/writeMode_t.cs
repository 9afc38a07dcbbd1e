/*
 * Output modes DataConvert passes to Save; RAW is the default.
 */
namespace gfx_convert_library
{
    public enum writeMode_t {MIF,RAW,ASM,C};
}
