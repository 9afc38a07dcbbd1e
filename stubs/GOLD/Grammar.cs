// Stand-in for the GOLD parser engine, which no package registry serves. Written from how
// hcore_assembler_library's myparser.cs and HCoreAssembler.cs call it; only the members they
// call exist. The grammar is a plain text (see hcore_assembler_library's
// Properties/HCoreGr.txt); LoadTables builds LALR(1) tables from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace GOLD
{
    /// <summary>
    /// Error gets the value 6 here, as it follows GroupEnd; the GOLD engine gives Error the value 7
    /// and leaves 6 unused, so the two differ wherever a symbol type is cast to or from its number.
    /// </summary>
    public enum SymbolType { Nonterminal, Content, Noise, End, GroupStart, GroupEnd, Error }

    public enum ParseMessage { TokenRead, Reduction, Accept, NotLoadedError, LexicalError, SyntaxError, GroupError, InternalError }

    internal class Symbol
    {
        public int index;
        public string name;
        public SymbolType type;
        public int priority;
        public Regex regex;
    }

    internal class Group
    {
        public Symbol container, start, end;
        public bool closed;
    }

    public class Production
    {
        internal int index;
        internal Symbol head;
        internal Symbol[] body;

        public int TableIndex() { return index; }

        public string Text()
        {
            return "<" + head.name + "> ::= " + string.Join(" ", body.Select(s => s.type == SymbolType.Nonterminal ? "<" + s.name + ">" : s.name));
        }
    }

    public class Token
    {
        internal Symbol symbol;
        internal int state;

        public object Data { get; set; }

        public SymbolType Type() { return symbol.type; }
    }

    public class Reduction
    {
        internal Token[] tokens;

        public Production Parent { get; internal set; }

        public Token this[int index] { get { return tokens[index]; } }

        public int Count() { return tokens.Length; }

        public object get_Data(int index) { return tokens[index].Data; }
    }

    /// <summary>
    /// The grammar text and the LALR(1) tables built from it: actions[state][terminal] is
    /// +(state+1) to shift, -(production+1) to reduce, int.MaxValue to accept.
    /// </summary>
    internal class Grammar
    {
        public const int Accept = int.MaxValue;
        public List<Symbol> symbols = new List<Symbol>();
        public List<Production> productions = new List<Production>();
        public List<Group> groups = new List<Group>();
        public RegexOptions options = RegexOptions.IgnoreCase;
        public Symbol start;
        string startName;
        public List<Dictionary<int, int>> actions = new List<Dictionary<int, int>>();
        public List<Dictionary<int, int>> gotos = new List<Dictionary<int, int>>();

        public Grammar(string text)
        {
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                if (line.Trim() == "" || line.StartsWith("#"))
                    continue;
                string[] f = line.Split(new[] { ' ' }, 6, StringSplitOptions.RemoveEmptyEntries);
                switch (f[0])
                {
                    case "PARAM":
                        if (f[1] == "CaseSensitive" && f[2] == "True")
                            options = RegexOptions.None;
                        break;
                    case "START":
                        startName = f[1];
                        break;
                    case "T":
                        var t = new Symbol { index = int.Parse(f[1]), name = f[2], type = kind(f[3]) };
                        if (f.Length > 5)
                        {
                            t.priority = int.Parse(f[4]);
                            t.regex = new Regex(@"\G(?:" + f[5] + ")", options);
                        }
                        symbols.Add(t);
                        break;
                    case "N":
                        symbols.Add(new Symbol { index = int.Parse(f[1]), name = f[2], type = SymbolType.Nonterminal });
                        break;
                    case "G":
                        groups.Add(new Group { container = find(f[1]), start = find(f[2]), end = find(f[3]), closed = f[4] == "closed" });
                        break;
                    case "P":
                        string[] p = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        productions.Add(new Production { index = int.Parse(p[1]), head = find(p[2]), body = p.Skip(4).Select(find).ToArray() });
                        break;
                }
            }
            start = find(startName);
            buildTables();
        }

        Symbol find(string name)
        {
            return symbols.First(s => s.name == name);
        }

        static SymbolType kind(string k)
        {
            switch (k)
            {
                case "eof": return SymbolType.End;
                case "error": return SymbolType.Error;
                case "noise": return SymbolType.Noise;
                case "groupstart": return SymbolType.GroupStart;
                case "groupend": return SymbolType.GroupEnd;
                default: return SymbolType.Content;
            }
        }

        bool isTerminal(Symbol s) { return s.type != SymbolType.Nonterminal; }

        /// <summary>
        /// LALR(1): LR(1) item sets whose cores are equal are merged as they are found, and a
        /// merged set that gains lookaheads is visited again.
        /// </summary>
        void buildTables()
        {
            var nullable = new HashSet<Symbol>();
            var first = symbols.ToDictionary(s => s, s => isTerminal(s) ? new HashSet<int> { s.index } : new HashSet<int>());
            for (bool changed = true; changed;)
            {
                changed = false;
                foreach (var p in productions)
                {
                    foreach (var s in p.body)
                    {
                        int before = first[p.head].Count;
                        first[p.head].UnionWith(first[s]);
                        changed |= first[p.head].Count != before;
                        if (!nullable.Contains(s))
                            goto next;
                    }
                    changed |= nullable.Add(p.head);
                next:;
                }
            }

            // item = production * 64 + dot; production -1 is the augmented start
            var augmented = new Production { index = -1, head = null, body = new[] { start } };
            Func<int, Production> prod = i => i < 0 ? augmented : productions[i];
            Func<int, int, long> item = (p, dot) => (long)(p + 1) * 64 + dot;

            var kernels = new List<Dictionary<long, HashSet<int>>>();
            var coreIndex = new Dictionary<string, int>();
            kernels.Add(new Dictionary<long, HashSet<int>> { { item(-1, 0), new HashSet<int> { 0 } } });
            coreIndex[item(-1, 0).ToString()] = 0;
            var work = new Queue<int>();
            work.Enqueue(0);
            var closures = new List<Dictionary<long, HashSet<int>>> { null };
            gotos.Add(new Dictionary<int, int>());

            while (work.Count > 0)
            {
                int st = work.Dequeue();
                var closure = kernels[st].ToDictionary(k => k.Key, k => new HashSet<int>(k.Value));
                var todo = new Queue<long>(closure.Keys);
                while (todo.Count > 0)
                {
                    long it = todo.Dequeue();
                    var p = prod((int)(it / 64) - 1);
                    int dot = (int)(it % 64);
                    if (dot >= p.body.Length || isTerminal(p.body[dot]))
                        continue;
                    var look = new HashSet<int>();
                    bool restNullable = true;
                    for (int i = dot + 1; i < p.body.Length && restNullable; i++)
                    {
                        look.UnionWith(first[p.body[i]]);
                        restNullable = nullable.Contains(p.body[i]);
                    }
                    if (restNullable)
                        look.UnionWith(closure[it]);
                    foreach (var q in productions.Where(q => q.head == p.body[dot]))
                    {
                        long qi = item(q.index, 0);
                        bool isNew = !closure.ContainsKey(qi);
                        if (isNew)
                            closure[qi] = new HashSet<int>();
                        int before = closure[qi].Count;
                        closure[qi].UnionWith(look);
                        if (isNew || closure[qi].Count != before)
                            todo.Enqueue(qi);
                    }
                }
                closures[st] = closure;

                foreach (var x in closure.Keys.Select(it => new { it, p = prod((int)(it / 64) - 1), dot = (int)(it % 64) })
                                              .Where(e => e.dot < e.p.body.Length).GroupBy(e => e.p.body[e.dot]))
                {
                    var kernel = x.ToDictionary(e => e.it + 1, e => new HashSet<int>(closure[e.it]));
                    string core = string.Join(",", kernel.Keys.OrderBy(k => k));
                    int target;
                    if (coreIndex.TryGetValue(core, out target))
                    {
                        bool grew = false;
                        foreach (var k in kernel)
                        {
                            int before = kernels[target][k.Key].Count;
                            kernels[target][k.Key].UnionWith(k.Value);
                            grew |= kernels[target][k.Key].Count != before;
                        }
                        if (grew && !work.Contains(target))
                            work.Enqueue(target);
                    }
                    else
                    {
                        target = kernels.Count;
                        kernels.Add(kernel);
                        closures.Add(null);
                        gotos.Add(new Dictionary<int, int>());
                        coreIndex[core] = target;
                        work.Enqueue(target);
                    }
                    gotos[st][x.Key.index] = target;
                }
            }

            // Shift wins a shift/reduce conflict, the lower production a reduce/reduce one.
            for (int st = 0; st < closures.Count; st++)
            {
                var act = new Dictionary<int, int>();
                foreach (var g in gotos[st].Where(g => isTerminal(symbols.First(s => s.index == g.Key))))
                    act[g.Key] = g.Value + 1;
                foreach (var c in closures[st].OrderByDescending(c => c.Key))
                {
                    int pi = (int)(c.Key / 64) - 1;
                    if ((int)(c.Key % 64) < prod(pi).body.Length)
                        continue;
                    foreach (int la in c.Value)
                    {
                        if (pi < 0)
                            act[la] = Accept;
                        else if (!act.ContainsKey(la) || act[la] < 0)
                            act[la] = -(pi + 1);
                    }
                }
                actions.Add(act);
            }
        }
    }
}
