// Stand-in for MonoMod.Cil: an ILContext is a list of recorded instructions, and an ILCursor
// records Emit(OpCodes.Ldarg_0) and EmitDelegate, which the hooked method then runs in order.
using System;
using System.Collections.Generic;
using Mono.Cecil.Cil;

namespace MonoMod.Cil
{
    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        internal readonly List<object> instructions = new List<object>();

        /// <summary>Ldarg_0 pushes the instance; a delegate takes its arguments off the stack.</summary>
        internal void Run(object self)
        {
            var stack = new Stack<object>();
            foreach (var instruction in instructions)
            {
                if (instruction is OpCode op)
                {
                    if (op != OpCodes.Ldarg_0) throw new NotSupportedException(op.Name);
                    stack.Push(self);
                    continue;
                }
                var d = (Delegate)instruction;
                var args = new object[d.Method.GetParameters().Length];
                for (int i = args.Length - 1; i >= 0; i--) args[i] = stack.Pop();
                var result = d.DynamicInvoke(args);
                if (d.Method.ReturnType != typeof(void)) stack.Push(result);
            }
        }
    }

    public class ILCursor
    {
        private readonly ILContext context;
        public ILCursor(ILContext context) { this.context = context; }

        public ILCursor Emit(OpCode opcode) { context.instructions.Add(opcode); return this; }

        public int EmitDelegate<T>(T cb) where T : Delegate { context.instructions.Add(cb); return context.instructions.Count - 1; }
    }
}
