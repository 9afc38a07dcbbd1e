/*
 * Assembles one source file by reading it into numbered lines, preprocessing those lines, parsing
 * the text into a program model and then resolving and checking that model. The reader and the
 * program are created inside parse, so parse must run before lines or assembleAndGetData are used.
 * Defines produced by the preprocessor are added to the program only after parsing and before
 * resolution. This object is also passed as the printer to the reader, preprocessor, parser and
 * program, so all their output goes through the same IPrint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GOLD;
using xcore_tools;

using xcore_tools.Common;
using xcore_tools.Data;
using hcore_assembler_library.Opcode;

namespace hcore_assembler_library
{
    public class HCoreAssembler : bitExtraction, IPrint
    {
        /// <summary>
        /// Output sink for print and dprint; every helper that receives this assembler as its
        /// IPrint ends up writing here.
        /// </summary>
        IPrint m_iprint;

        public HCoreAssembler(IPrint iprint)
        {
            m_iprint = iprint;
        }
        public string sourceFile { get; set; }
        LineTextReader m_reader;
        /// <summary>
        /// Valid only after parse has created m_reader; before that the getter dereferences a null
        /// reader.
        /// </summary>
        public List<Line> lines { get { return m_reader.lines; } }

        Programm m_program;
        string txtParseTree = "";
        public void parse(Dictionary<string, string> preDefines, bool trace)
        {
            m_program = new Programm(this);
            m_reader = new LineTextReader(sourceFile, this);
            // The preprocessor works on the same Line list that the parser later streams through
            // m_reader, and the defines it collects are kept for after parsing.
            var defines = preprocess(preDefines, m_reader.lines);

            print("Start HCore assembler @" + System.DateTime.Now.ToString("HH:mm:ss") + "\n");

            MyParser parser = new MyParser(m_program, this);
            parser.Setup();
            parser.Parse(m_reader);
            // add all defines we got from the preprocessor
            m_program.addDefines(defines);
            // These three steps run in a fixed order; per-opcode preresolve registers labels and
            // resolve reads them, so every label exists before any forward reference is looked up.
            m_program.preresolve();
            m_program.resolve();
            m_program.check();
            if (trace)
            {
                print("HCore Trace Long Style\n");
                m_program.trace();
            }
        }

        /// <summary>
        /// Requires root.Parent to be set; the resulting text is kept in txtParseTree.
        /// </summary>
        private void DrawReductionTree(Reduction root)
        {
            StringBuilder tree = new StringBuilder();
            tree.AppendLine("+-" + root.Parent.Text());
            DrawReduction(tree, root, 1);
            txtParseTree = tree.ToString();
        }

        private void DrawReduction(StringBuilder tree, Reduction reduction, int indent)
        {
            string indentString = "";
            for (int indentSpaces = 1; indentSpaces <= indent; indentSpaces++)
                indentString += "| ";

            for (int tokenPosition = 0; tokenPosition < reduction.Count(); tokenPosition++)
            {
                SymbolType type = reduction[tokenPosition].Type();

                if (type == SymbolType.Nonterminal)
                {
                    Reduction subReduction = (Reduction)reduction[tokenPosition].Data;
                    tree.AppendLine(indentString + "+- P" + subReduction.Parent.Text());
                    DrawReduction(tree, subReduction, indent + 1);
                }
                else
                {
                    string token = (string)reduction[tokenPosition].Data;
                    tree.AppendLine(indentString + "+- L" + token);
                }
            }

        }
        /// <summary>
        /// Delegates to the program built by parse, so calling it first throws on the null
        /// m_program.
        /// </summary>
        public List<uint> assembleAndGetData()
        {
            return m_program.assembleAndGetData();
        }
        Dictionary<string, string> preprocess(Dictionary<string, string> preDefines, List<Line> lines)
        {
            HcorePreprocessor preprocessor = new HcorePreprocessor(this);
            preprocessor.process(preDefines, lines);

            return preprocessor.defines;
        }

        public void print(string txt)
        {
            m_iprint.print(txt);
        }

        public void dprint(string txt)
        {
            m_iprint.dprint(txt);
        }
    }
}
