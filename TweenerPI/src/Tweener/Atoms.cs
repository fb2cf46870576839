using System.Collections.Generic;
using System.Threading;

namespace Tweener
{
    /// <summary>One use of a command or component: how many vertices it worked on, and its name.</summary>
    public class Atom
    {
        public Atom(int count, string name) { Count = count; Name = name; }
        public int Count { get; }
        public string Name { get; }
    }

    /// <summary>The uses of this session, checked in with the licence server at shutdown.</summary>
    public class Atoms
    {
        public static List<Atom> atoms = new List<Atom>();
    }

    /// <summary>The cancellation token of the solve in progress, checked by the solver.</summary>
    public static class Cancel
    {
        static CancellationToken token;
        public static void SetToken(CancellationToken t) => token = t;
        public static void ClearToken() => token = CancellationToken.None;
        public static bool IsCancelled => token.IsCancellationRequested;
    }
}
