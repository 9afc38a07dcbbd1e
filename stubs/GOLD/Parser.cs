// Stand-in for the GOLD parser engine (see Grammar.cs): the tokenizer and the LALR(1) driver.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GOLD
{
    public class Parser
    {
        Grammar m_grammar;
        TextReader m_reader;
        // characters read but not yet tokenized; the tokenizer reads one past each token
        StringBuilder m_buffer = new StringBuilder();
        bool m_eof;
        // set when a token ends a line: the character after it is read once the parser takes it
        bool m_lineEnd;
        Stack<Token> m_stack = new Stack<Token>();
        Token m_input;
        Token m_head;

        public bool TrimReductions { get; set; }

        /// <summary>
        /// The reduction just reported; what the caller sets here becomes the data of the
        /// nonterminal it produced.
        /// </summary>
        public object CurrentReduction
        {
            get { return m_head == null ? null : m_head.Data; }
            set { if (m_head != null) m_head.Data = value; }
        }

        public bool LoadTables(BinaryReader reader)
        {
            var bytes = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
            m_grammar = new Grammar(Encoding.UTF8.GetString(bytes));
            return true;
        }

        public bool Open(TextReader reader)
        {
            m_reader = reader;
            m_buffer.Clear();
            m_eof = false;
            m_lineEnd = false;
            m_stack.Clear();
            m_stack.Push(new Token { state = 0 });
            m_input = null;
            m_head = null;
            return true;
        }

        public ParseMessage Parse()
        {
            if (m_grammar == null || m_reader == null)
                return ParseMessage.NotLoadedError;

            while (true)
            {
                if (m_input == null)
                {
                    ParseMessage message;
                    m_input = nextToken(out message);
                    return message;
                }

                // read past a line end only once the token is known to fit, so that an error on
                // it is reported while the reader still stands on its line
                if (m_lineEnd)
                {
                    if (!fits(m_input))
                        return ParseMessage.SyntaxError;
                    m_lineEnd = false;
                    readMore();
                }
                int action;
                if (!m_grammar.actions[m_stack.Peek().state].TryGetValue(m_input.symbol.index, out action))
                    return ParseMessage.SyntaxError;
                if (action == Grammar.Accept)
                    return ParseMessage.Accept;
                if (action > 0)
                {
                    m_input.state = action - 1;
                    m_stack.Push(m_input);
                    m_input = null;
                    continue;
                }

                Production production = m_grammar.productions[-action - 1];
                var tokens = new Token[production.body.Length];
                for (int i = tokens.Length - 1; i >= 0; i--)
                    tokens[i] = m_stack.Pop();
                var head = new Token { symbol = production.head, state = m_grammar.gotos[m_stack.Peek().state][production.head.index] };
                m_stack.Push(head);
                if (TrimReductions && tokens.Length == 1 && tokens[0].Type() == SymbolType.Nonterminal)
                {
                    head.Data = tokens[0].Data;
                    continue;
                }
                head.Data = new Reduction { tokens = tokens, Parent = production };
                m_head = head;
                return ParseMessage.Reduction;
            }
        }

        /// <summary>
        /// Whether the token is shifted after the reductions it causes; LALR(1) tables may
        /// reduce before they find an error.
        /// </summary>
        bool fits(Token input)
        {
            var states = m_stack.Select(t => t.state).Reverse().ToList();
            while (true)
            {
                int action;
                if (!m_grammar.actions[states.Last()].TryGetValue(input.symbol.index, out action))
                    return false;
                if (action > 0 || action == Grammar.Accept)
                    return true;
                Production production = m_grammar.productions[-action - 1];
                states.RemoveRange(states.Count - production.body.Length, production.body.Length);
                states.Add(m_grammar.gotos[states.Last()][production.head.index]);
            }
        }

        bool readMore()
        {
            if (m_eof)
                return false;
            int c = m_reader.Read();
            if (c < 0)
            {
                m_eof = true;
                return false;
            }
            m_buffer.Append((char)c);
            return true;
        }

        /// <summary>
        /// Longest match of any terminal at the start of the buffer; a tie goes to the lower
        /// priority number.
        /// </summary>
        Symbol match(out int length)
        {
            string text = m_buffer.ToString();
            Symbol best = null;
            length = 0;
            foreach (var s in m_grammar.symbols.Where(s => s.regex != null))
            {
                var m = s.regex.Match(text, 0);
                if (m.Success && m.Length > 0 && (m.Length > length || (m.Length == length && s.priority < best.priority)))
                {
                    best = s;
                    length = m.Length;
                }
            }
            return best;
        }

        Token nextToken(out ParseMessage message)
        {
            message = ParseMessage.TokenRead;
            while (true)
            {
                Symbol best;
                int length;
                // read until the match stops short of the buffer's end, as a token is only
                // known to be complete once the character after it is seen
                while (true)
                {
                    best = match(out length);
                    if (best != null ? length < m_buffer.Length : m_buffer.ToString().Contains('\n'))
                        break;
                    // no token goes on past a line end
                    if (best != null && m_buffer[length - 1] == '\n')
                    {
                        m_lineEnd = true;
                        break;
                    }
                    if (!readMore())
                        break;
                }

                if (m_buffer.Length == 0)
                    return new Token { symbol = m_grammar.symbols.First(s => s.type == SymbolType.End), Data = "" };
                if (best == null)
                {
                    message = ParseMessage.LexicalError;
                    return null;
                }

                string text = m_buffer.ToString(0, length);
                m_buffer.Remove(0, length);
                if (best.type == SymbolType.Noise)
                    continue;
                if (best.type != SymbolType.GroupStart)
                    return new Token { symbol = best, Data = text };

                Group group = m_grammar.groups.First(g => g.start == best);
                int i = 0;
                while (true)
                {
                    // the end symbols are at most two characters long and none goes on past a line end
                    while (m_buffer.Length < i + 2 && !(i < m_buffer.Length && m_buffer[i] == '\n') && readMore())
                        ;
                    if (i >= m_buffer.Length)
                    {
                        message = ParseMessage.GroupError;
                        return null;
                    }
                    var end = group.end.regex.Match(m_buffer.ToString(), i);
                    if (end.Success)
                    {
                        m_buffer.Remove(0, group.closed ? i + end.Length : i);
                        break;
                    }
                    i++;
                }
            }
        }
    }
}
