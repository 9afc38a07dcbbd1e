/*
 * Drives a GOLD parser over assembler source and turns its reductions into HOpcode objects
 * appended to a Programm. Setup must run first to load the compiled grammar tables; Parse then
 * loops on the engine and hands every reduction to CreateNewObject. Child rules reduce before the
 * rule containing them, so register, condition and immediate reductions fill the pending
 * opcodeInfo before its Operation rule reduces. That reduction wraps opcodeInfo in an HOpcode,
 * adds it to the program and starts a fresh HOpcodeInfo. Label names and the shift count travel
 * between reductions in fields, because every reduction returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GOLD;
using xcore_tools;
using hcore_assembler_library;
using hcore_assembler_library.Opcode;

class MyParser
{

    /// <summary>
    /// Mirrors the symbol table of the compiled grammar, with each value equal to that symbol's
    /// table index.
    /// </summary>
    enum SymbolIndex
    {
        /// <summary>(EOF)</summary>
        Eof = 0,
        /// <summary>(Error)</summary>
        Error = 1,
        /// <summary>Comment</summary>
        Comment = 2,
        /// <summary>Whitespace</summary>
        Whitespace = 3,
        /// <summary>Timesdiv</summary>
        Timesdiv = 4,
        /// <summary>Divtimes</summary>
        Divtimes = 5,
        /// <summary>Semi</summary>
        Semi = 6,
        /// <summary>.</summary>
        Dot = 7,
        /// <summary>Gt</summary>
        Gt = 8,
        /// <summary>Bininteger</summary>
        Bininteger = 9,
        /// <summary>Cc</summary>
        Cc = 10,
        /// <summary>Comma</summary>
        Comma = 11,
        /// <summary>Command</summary>
        Command = 12,
        /// <summary>Hexinteger</summary>
        Hexinteger = 13,
        /// <summary>Hold</summary>
        Hold = 14,
        /// <summary>Identifier</summary>
        Identifier = 15,
        /// <summary>Integer</summary>
        Integer = 16,
        /// <summary>Last</summary>
        Last = 17,
        /// <summary>NEWLINE</summary>
        Newline = 18,
        /// <summary>Opcode</summary>
        Opcode = 19,
        /// <summary>opcodea</summary>
        Opcodea = 20,
        /// <summary>opcodeba</summary>
        Opcodeba = 21,
        /// <summary>opcodebancc</summary>
        Opcodebancc = 22,
        /// <summary>opcodebas</summary>
        Opcodebas = 23,
        /// <summary>opcodebasncc</summary>
        Opcodebasncc = 24,
        /// <summary>opcodec</summary>
        Opcodec = 25,
        /// <summary>opcodeca</summary>
        Opcodeca = 26,
        /// <summary>opcodecancc</summary>
        Opcodecancc = 27,
        /// <summary>opcodecb</summary>
        Opcodecb = 28,
        /// <summary>opcodecba</summary>
        Opcodecba = 29,
        /// <summary>opcodecncc</summary>
        Opcodecncc = 30,
        /// <summary>opcodefcbancc</summary>
        Opcodefcbancc = 31,
        /// <summary>Register</summary>
        Register = 32,
        /// <summary>Condition</summary>
        Condition = 33,
        /// <summary>Destination</summary>
        Destination = 34,
        /// <summary>Immidiate</summary>
        Immidiate = 35,
        /// <summary>Label</summary>
        Label = 36,
        /// <summary>NL</summary>
        Nl = 37,
        /// <summary>NLOPT</summary>
        Nlopt = 38,
        /// <summary>Operation</summary>
        Operation = 39,
        /// <summary>Program</summary>
        Program = 40,
        /// <summary>Shr</summary>
        Shr = 41,
        /// <summary>Sourcea</summary>
        Sourcea = 42,
        /// <summary>Sourceb</summary>
        Sourceb = 43,
        /// <summary>Sourcelabel</summary>
        Sourcelabel = 44,
        /// <summary>Start</summary>
        Start = 45,
        /// <summary>Statement</summary>
        Statement = 46,
    };

    /// <summary>
    /// Mirrors the production table of the compiled grammar. CreateNewObject casts the reduced
    /// rule's table index to this enum, so the order here must match the loaded tables exactly or
    /// reductions land in the wrong cases.
    /// </summary>
    enum ProductionIndex
    {
        /// <summary>Nl ::= NEWLINE</summary>
        Nl_Newline = 0,
        /// <summary>Nl ::= Nl NEWLINE</summary>
        Nl_Newline2 = 1,
        /// <summary>Nlopt ::= NEWLINE</summary>
        Nlopt_Newline = 2,
        /// <summary>Nlopt ::=</summary>
        Nlopt = 3,
        /// <summary>Start ::= Program</summary>
        Start = 4,
        /// <summary>Program ::= Nlopt Nl</summary>
        Program = 5,
        /// <summary>Program ::= Program Statement Nl</summary>
        Program2 = 6,
        /// <summary>Program ::= Program Nlopt Nl</summary>
        Program3 = 7,
        /// <summary>Label ::= identifier</summary>
        Label_Identifier = 8,
        /// <summary>Sourcelabel ::= identifier</summary>
        Sourcelabel_Identifier = 9,
        /// <summary>Shr ::= Shr gt</summary>
        Shr_Gt = 10,
        /// <summary>Shr ::=</summary>
        Shr = 11,
        /// <summary>Immidiate ::= integer</summary>
        Immidiate_Integer = 12,
        /// <summary>Immidiate ::= hexinteger</summary>
        Immidiate_Hexinteger = 13,
        /// <summary>Immidiate ::= bininteger</summary>
        Immidiate_Bininteger = 14,
        /// <summary>Immidiate (label reference)</summary>
        Immidiate = 15,
        /// <summary>Immidiate (label reference)</summary>
        Immidiate2 = 16,
        /// <summary>Statement ::= Label nl</summary>
        Statement = 17,
        /// <summary>Statement ::= Label Statement</summary>
        Statement2 = 18,
        /// <summary>Statement ::= Statement Label</summary>
        Statement3 = 19,
        /// <summary>Condition ::= dot cc</summary>
        Condition_Dot_Cc = 20,
        /// <summary>Condition ::=</summary>
        Condition = 21,
        /// <summary>Operation ::= opcodefcbancc Register comma comma Immidiate</summary>
        Operation_Opcodefcbancc_Register_Comma_Comma = 22,
        /// <summary>Operation ::= opcodebasncc comma comma Destination Immidiate</summary>
        Operation_Opcodebasncc_Comma_Comma = 23,
        /// <summary>Operation ::= opcodebancc comma Immidiate</summary>
        Operation_Opcodebancc_Comma = 24,
        /// <summary>Operation ::= opcodecancc comma Sourceb Immidiate</summary>
        Operation_Opcodecancc_Comma = 25,
        /// <summary>Operation ::= opcodecncc Sourcea Sourceb Immidiate</summary>
        Operation_Opcodecncc = 26,
        /// <summary>Operation ::= opcodecba comma comma</summary>
        Operation_Opcodecba_Comma_Comma = 27,
        /// <summary>Operation ::= opcodeba comma</summary>
        Operation_Opcodeba_Comma = 28,
        /// <summary>Operation ::= opcodebas comma comma Destination</summary>
        Operation_Opcodebas_Comma_Comma = 29,
        /// <summary>Operation ::= opcodeca comma</summary>
        Operation_Opcodeca_Comma = 30,
        /// <summary>Operation ::= opcodecb comma</summary>
        Operation_Opcodecb_Comma = 31,
        /// <summary>Operation ::= opcodea Sourcea</summary>
        Operation_Opcodea = 32,
        /// <summary>Operation ::= opcodec Sourceb</summary>
        Operation_Opcodec = 33,
        /// <summary>Operation ::= Opcode</summary>
        Operation_Opcode = 34,
        /// <summary>Operation ::= command Operation</summary>
        Operation_Command = 35,
        /// <summary>Destination ::= register</summary>
        Destination_Register = 36,
        /// <summary>Destination ::= hold</summary>
        Destination_Hold = 37,
        /// <summary>Sourceb ::= register</summary>
        Sourceb_Register = 38,
        /// <summary>Sourceb ::= last</summary>
        Sourceb_Last = 39,
        /// <summary>Sourcea ::= register</summary>
        Sourcea_Register = 40,
        /// <summary>Sourcea ::= hold</summary>
        Sourcea = 41,
    };

    IPrint m_iprint;
    Programm m_programm;

    /// <summary>
    /// Engine instance reused across calls. Its tables stay empty until Setup loads them.
    /// </summary>
    GOLD.Parser parser = new GOLD.Parser();

    /// <summary>
    /// Pending instruction being filled by operand reductions. The first one has no source line
    /// attached. Later ones get the reader's line at the moment the previous instruction reduced.
    /// </summary>
    HOpcodeInfo opcodeInfo = new HOpcodeInfo();

    /// <summary>
    /// Most recently appended opcode. Label productions attach names to it and do nothing while it
    /// is still null.
    /// </summary>
    HOpcode currentOpcode;

    public MyParser(Programm iprogramm , IPrint iprint)
    {
        m_programm = iprogramm;

        m_iprint = iprint; 
    
    }

    public void Setup()
    {
        // The embedded resource holds the compiled grammar tables, which are read through a
        // BinaryReader as LoadTables expects.
        byte[] compiledGrammar = hcore_assembler_library.Properties.Resource.HCoreGr;

        Stream stream = new MemoryStream(compiledGrammar);
        BinaryReader reader = new BinaryReader(stream);
        parser.LoadTables(reader);
    }

    /// <summary>
    /// Last identifier reduced as a label definition and as a label operand, respectively.
    /// </summary>
    string m_label = "";
    string m_sourceLabel = "";

    /// <summary>
    /// Label that stood on a line by itself (Statement ::= Label nl). It is held until a Statement2
    /// or Statement3 reduction attaches it to currentOpcode.
    /// </summary>
    string m_lastLabel = "";

    /// <summary>
    /// Right-shift amount in bits for a label immediate. It is reset at program start and after
    /// each instruction.
    /// </summary>
    int m_shr_counter = 0;


    /// <summary>
    /// Returns true only when the engine reports Accept. Lexical and syntax errors throw with the
    /// current line's text, and the other engine errors end the loop with false.
    /// </summary>
    public bool Parse(LineTextReader reader)
    {
        parser.Open(reader);
        // Trimming would skip single-symbol rules such as Label ::= identifier or Immidiate ::=
        // integer, and CreateNewObject depends on seeing those rules to capture token text.
        parser.TrimReductions = false;    // Please read about this feature before enabling  

        bool done = false;                // Controls when we leave the loop
        bool accepted = false;            // Was the parse successful?

        while (!done)
        {
            ParseMessage response = parser.Parse();

            switch(response) {

                case ParseMessage.TokenRead:
                    // You don't have to do anything here.
                    break;

                case ParseMessage.Reduction:
                    // Create a custom object to store the reduction
                    parser.CurrentReduction = CreateNewObject(parser.CurrentReduction as GOLD.Reduction, reader);
                    break;

                case ParseMessage.Accept:
                    // Accepted!
                    done = true;
                    accepted = true;
                    break;

                case ParseMessage.LexicalError:
                    throw (new Exception("LexicalError at " + reader.currentLine.printable()));

                case ParseMessage.NotLoadedError:
                    // This error occurs if the grammar was not loaded
                    done = true;
                    break;

                case ParseMessage.GroupError:
                    // Group error; hit the end of the file before the group was closed
                    done = true;
                    break;

                case ParseMessage.InternalError:
                    // INTERNAL ERROR! Something is horribly wrong.
                    done = true;
                    break;

                case ParseMessage.SyntaxError:
                    // SYNTAX ERROR! Incoming token breaks the current rule.
                    done = true;
                    throw (new Exception("SyntaxError at " + reader.currentLine.printable()));
            }
        }
        return accepted;
    }



    /// <summary>
    /// Creates a new object.
    /// </summary>
    /// <param name="r">The reduction</param>
    /// <returns>An object for the respective reduction.</returns>
    private object CreateNewObject(Reduction r, LineTextReader reader)
    {
        // The table index of the rule being reduced selects the case. Productions without a case,
        // such as the empty Shr rule or the Program continuation rules, do nothing.
        switch ((ProductionIndex)r.Parent.TableIndex())
        {
            case ProductionIndex.Program:
                // Program ::= Nlopt Nl starts the program, so any shift count left over is
                // dropped.
                m_shr_counter = 0;
                break;

            case ProductionIndex.Label_Identifier:
                // The name is also written into the pending opcodeInfo, which belongs to the next
                // Operation to reduce. A label placed before an instruction, or on the line above
                // it, therefore names that instruction.
                m_label = (string)r.get_Data(0);
                if (opcodeInfo != null)
                {
                    opcodeInfo.setLabelName(m_label);
                }
                break;

            case ProductionIndex.Sourcelabel_Identifier:
                // Only remembered here; the following Immidiate reduction copies it into
                // opcodeInfo.
                m_sourceLabel = (string)r.get_Data(0);
                break;

             case ProductionIndex.Shr_Gt:
                // Each gt adds 8 bits of right shift, e.g. a label followed by two gt tokens
                // yields 16.
                m_shr_counter += 8;
                break;

             case ProductionIndex.Immidiate_Integer:
                // Convert.ToInt64 throws on text that is not a number or exceeds 64 bits, and that
                // exception propagates out of Parse.
                opcodeInfo.setImmediate(Convert.ToInt64((string)r.get_Data(0)),0);
                break;

            case ProductionIndex.Immidiate_Hexinteger:
                // Drops the first character of the token before parsing it in base 16, e.g. a
                // remainder of ff gives 255. Numeric immediates always get a shift count of 0.
                opcodeInfo.setImmediate(Convert.ToInt64(((string)r.get_Data(0)).Remove(0,1), 16), 0);
                break;

            case ProductionIndex.Immidiate_Bininteger:
                // Same prefix drop with base 2, e.g. a remainder of 101 gives 5.
                opcodeInfo.setImmediate(Convert.ToInt64(((string)r.get_Data(0)).Remove(0, 1), 2), 0);
                break;

            case ProductionIndex.Immidiate:
                // Label immediate: stores the name captured by Sourcelabel_Identifier together
                // with the shift accumulated from gt tokens.
                opcodeInfo.setImmediate(m_sourceLabel, m_shr_counter);
                break;

            case ProductionIndex.Immidiate2:
                // Second label-reference rule, handled identically to the first.
                opcodeInfo.setImmediate(m_sourceLabel, m_shr_counter);
                break;

            case ProductionIndex.Statement:
                // A label alone on its line is parked in m_lastLabel.
                m_lastLabel = m_label;
                break;

            case ProductionIndex.Statement2:
                // Label Statement: attaches any parked label and then the current label to the
                // latest opcode. It clears the parked one so it is not attached again.
                if (currentOpcode != null)
                {
                    if (m_lastLabel != "")
                    {
                        currentOpcode.labelNames.Add(m_lastLabel);
                    }
                    currentOpcode.labelNames.Add(m_label);
                    m_lastLabel = "";
                }
                break;

            case ProductionIndex.Statement3:
                // Statement Label: attaches the parked m_lastLabel to the latest opcode and clears
                // it.
                if (currentOpcode != null)
                {
                    currentOpcode.labelNames.Add(m_lastLabel);
                    m_lastLabel = "";
                }
                break;

            case ProductionIndex.Condition_Dot_Cc:
                // Data index 1 is the cc token after the dot; its text goes through setCondition's
                // mapping.
                opcodeInfo.setCondition((string)r.get_Data(1));
                break;

            case ProductionIndex.Condition:
                // No condition written, so setCondition falls back to ever.
                opcodeInfo.setCondition("");
                break;



            // Register is token 1 and becomes the destination, and the condition is forced to ev.
            // Every Operation case then follows one pattern: it takes the name from token 0,
            // builds an HOpcode over the program's shared labels, and appends it. It finishes with
            // a fresh HOpcodeInfo and a zeroed shift count, so nothing carries over into the next
            // instruction.
            case ProductionIndex.Operation_Opcodefcbancc_Register_Comma_Comma:
                opcodeInfo.setDestination(true, toRegister((string)r.get_Data(1)));
                opcodeInfo.setCondition("ev");
                opcodeInfo.setCodeType(HOpcodeInfo.codeType_e.CBA);
                opcodeInfo.setOpcodeName((string)r.get_Data(0));
                currentOpcode = new HOpcode(m_programm.labels , opcodeInfo);
                m_programm.addOpcode(currentOpcode);
                // create the next one
                opcodeInfo = new HOpcodeInfo(reader.currentLine);
                m_shr_counter = 0;
                break;

            case ProductionIndex.Operation_Opcodebasncc_Comma_Comma:
                // The ncc rules contain no Condition symbol, so the condition is set to ev
                // explicitly.
                opcodeInfo.setCondition("ev");
                opcodeInfo.setCodeType(HOpcodeInfo.codeType_e.BAS);
                opcodeInfo.setOpcodeName((string)r.get_Data(0));
                currentOpcode = new HOpcode(m_programm.labels , opcodeInfo);
                m_programm.addOpcode(currentOpcode);
                opcodeInfo = new HOpcodeInfo(reader.currentLine);
                m_shr_counter = 0;

                break;

            case ProductionIndex.Operation_Opcodebancc_Comma:
                opcodeInfo.setCondition("ev");
                opcodeInfo.setCodeType(HOpcodeInfo.codeType_e.BA);
                opcodeInfo.setOpcodeName((string)r.get_Data(0));
                currentOpcode = new HOpcode(m_programm.labels , opcodeInfo);
                m_programm.addOpcode(currentOpcode);
                opcodeInfo = new HOpcodeInfo(reader.currentLine);
                m_shr_counter = 0;

                break;

            case ProductionIndex.Operation_Opcodecancc_Comma:
                opcodeInfo.setCondition("ev");
                opcodeInfo.setCodeType(HOpcodeInfo.codeType_e.CA);
                opcodeInfo.setOpcodeName((string)r.get_Data(0));
                currentOpcode = new HOpcode(m_programm.labels , opcodeInfo);
                m_programm.addOpcode(currentOpcode);
                opcodeInfo = new HOpcodeInfo(reader.currentLine);
                m_shr_counter = 0;

                break;

            case ProductionIndex.Operation_Opcodecncc:
                opcodeInfo.setCondition("ev");
                opcodeInfo.setCodeType(HOpcodeInfo.codeType_e.C);
                opcodeInfo.setOpcodeName((string)r.get_Data(0));
                currentOpcode = new HOpcode(m_programm.labels , opcodeInfo);
                m_programm.addOpcode(currentOpcode);
                opcodeInfo = new HOpcodeInfo(reader.currentLine);
                m_shr_counter = 0;

                break;

            case ProductionIndex.Operation_Opcodecba_Comma_Comma:
                // Rules without ncc keep whatever the Condition reduction already stored in
                // opcodeInfo.
                opcodeInfo.setCodeType(HOpcodeInfo.codeType_e.CBA);
                opcodeInfo.setOpcodeName((string)r.get_Data(0));
                currentOpcode = new HOpcode(m_programm.labels , opcodeInfo);
                m_programm.addOpcode(currentOpcode);
                opcodeInfo = new HOpcodeInfo(reader.currentLine);
                m_shr_counter = 0;

                break;

            case ProductionIndex.Operation_Opcodeba_Comma:
                opcodeInfo.setCodeType(HOpcodeInfo.codeType_e.BA);
                opcodeInfo.setOpcodeName((string)r.get_Data(0));
                currentOpcode = new HOpcode(m_programm.labels , opcodeInfo);
                m_programm.addOpcode(currentOpcode);
                opcodeInfo = new HOpcodeInfo(reader.currentLine);
                m_shr_counter = 0;
                break;

            case ProductionIndex.Operation_Opcodebas_Comma_Comma:
                opcodeInfo.setCodeType(HOpcodeInfo.codeType_e.BAS);
                opcodeInfo.setOpcodeName((string)r.get_Data(0));
                currentOpcode = new HOpcode(m_programm.labels , opcodeInfo);
                m_programm.addOpcode(currentOpcode);
                opcodeInfo = new HOpcodeInfo(reader.currentLine);
                m_shr_counter = 0;
                break;

            case ProductionIndex.Operation_Opcodeca_Comma:
                opcodeInfo.setCodeType(HOpcodeInfo.codeType_e.CA);
                opcodeInfo.setOpcodeName((string)r.get_Data(0));
                currentOpcode = new HOpcode(m_programm.labels , opcodeInfo);
                m_programm.addOpcode(currentOpcode);
                opcodeInfo = new HOpcodeInfo(reader.currentLine);
                m_shr_counter = 0;
                break;

            case ProductionIndex.Operation_Opcodecb_Comma:
                opcodeInfo.setCodeType(HOpcodeInfo.codeType_e.CB);
                opcodeInfo.setOpcodeName((string)r.get_Data(0));
                currentOpcode = new HOpcode(m_programm.labels , opcodeInfo);
                m_programm.addOpcode(currentOpcode);
                opcodeInfo = new HOpcodeInfo(reader.currentLine);
                m_shr_counter = 0;

                break;

            case ProductionIndex.Operation_Opcodea:
                opcodeInfo.setCodeType(HOpcodeInfo.codeType_e.A);
                opcodeInfo.setOpcodeName((string)r.get_Data(0));
                currentOpcode = new HOpcode(m_programm.labels , opcodeInfo);
                m_programm.addOpcode(currentOpcode);
                opcodeInfo = new HOpcodeInfo(reader.currentLine);
                m_shr_counter = 0;

                break;

            case ProductionIndex.Operation_Opcodec:
                opcodeInfo.setCodeType(HOpcodeInfo.codeType_e.C);
                opcodeInfo.setOpcodeName((string)r.get_Data(0));
                currentOpcode = new HOpcode(m_programm.labels , opcodeInfo);
                m_programm.addOpcode(currentOpcode);
                opcodeInfo = new HOpcodeInfo(reader.currentLine);
                m_shr_counter = 0;
                break;



                // simple opcode without parameters
            case ProductionIndex.Operation_Opcode:
                // No operands: code type NOTHING, and the operand slots keep their constructor
                // defaults.
                opcodeInfo.setCodeType(HOpcodeInfo.codeType_e.NOTHING);
                opcodeInfo.setOpcodeName((string)r.get_Data(0));
                currentOpcode = new HOpcode(m_programm.labels , opcodeInfo);
                m_programm.addOpcode(currentOpcode);
                opcodeInfo = new HOpcodeInfo(reader.currentLine);
                m_shr_counter = 0;
                break;

            // The inner Operation has already reduced and appended its own opcode. This case adds
            // a second HOpcode named by the command token, built from the fresh opcodeInfo, so the
            // command follows that instruction in program order.
            case ProductionIndex.Operation_Command:
                // simple opcode without parameters
                opcodeInfo.setOpcodeName((string)r.get_Data(0));
                currentOpcode = new HOpcode(m_programm.labels , opcodeInfo);
                m_programm.addOpcode(currentOpcode);
                opcodeInfo = new HOpcodeInfo(reader.currentLine);
                m_shr_counter = 0;
                break;


                // concrete 

                 case ProductionIndex.Destination_Register:
                // A register destination takes the number decoded by toRegister.
                opcodeInfo.setDestination(true, toRegister((string)r.get_Data(0)));
                break;

                 case ProductionIndex.Destination_Hold:
                // hold stores a non-register destination with number 0.
                opcodeInfo.setDestination(false, 0);
                break;

                 case ProductionIndex.Sourceb_Register:
                opcodeInfo.setSourceB(true, toRegister((string)r.get_Data(0)));
                break;

                 case ProductionIndex.Sourceb_Last:
                // last selects a non-register source B with number 0.
                opcodeInfo.setSourceB(false, 0);
                break;

                 case ProductionIndex.Sourcea_Register:
                opcodeInfo.setSourceA(true, toRegister((string)r.get_Data(0)));
                break;

             case ProductionIndex.Sourcea:
                // hold for source A likewise stores a non-register slot with number 0.
                opcodeInfo.setSourceA(false, 0);
                break;


            // these reductions can just be discarded
            case ProductionIndex.Nl_Newline:
            // Newline and start rules carry no data, so they are discarded.
            case ProductionIndex.Nl_Newline2:
            case ProductionIndex.Nlopt_Newline:
            case ProductionIndex.Nlopt:
            case ProductionIndex.Start:
                break;
        }

        return null;
    }

    /// <summary>
    /// Converts a register name into its numeric id
    /// </summary>
    private int toRegister(string din)
    {
        // Parses everything after the first character as a decimal number before checking the
        // prefix, so a non-numeric remainder throws FormatException from Convert.
        Int32 value = Convert.ToInt32(din.Remove(0,1));

        // An r or R prefix returns the number unchanged, e.g. r5 gives 5.
        if (din[0] != 'r' && din[0] != 'R')
        {
            //special register
            if (din[0] == 't' || din[0] == 'T')
            {
                // t aliases map directly onto 0..15, e.g. t3 gives 3.
                if((value < 0) || value > 15){
                    throw new Exception("Error: register alias t can only in range 0..15 and not " + value);
                }
            }else if(din[0] == 'u' || din[0] == 'U'){
                if((value < 0) || value > 111){
                    throw new Exception("Error: register alias u can only in range 0..111 and not " + value);
                }
                // u aliases are shifted past the t range, so u0 gives 16, u3 gives 19 and u111
                // gives 127.
                value += 0x10;
            }
        }
        return value;
    }
}
