using System;
using System.Text.RegularExpressions;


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
            // Whole identifiers that name a parameter are replaced in one pass, so a parameter
            // name inside another name or inside an inserted argument stays as it is.
            if (args != null) {
                if (iargs.Length != args.Length) {
                    throw new Exception("Error at preprocessor macro resolving, argument count is not equal to definition at macro name '" + name + "'");
                }
                _text = Regex.Replace(_text, "[A-Za-z_][A-Za-z0-9_]*", m => {
                    int i = Array.FindIndex(args, a => a.Trim() == m.Value);
                    return i < 0 ? m.Value : iargs[i];
                });
            }
            // Every '@' becomes the current counter value, which gives labels that are unique per
            // expansion. The counter advances on every resolve.
            _text = _text.Replace("@", "" + m_loopCounter);
            m_loopCounter++;
            return _text.Split(new Char[] {'\n'});
        }
    }
}
