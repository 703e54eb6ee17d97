// Stand-in for MonoMod: the MonoMod.Cil cursor over Mono.Cecil's instructions, and the runtime behind HookGen's
// On.* and IL.* events, which compiles the edited IL to a DynamicMethod and has Harmony detour the method to the hooks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Collections.Generic;
using MonoMod.Cil;
using OpCode = Mono.Cecil.Cil.OpCode;
using OpCodes = Mono.Cecil.Cil.OpCodes;
using ReflectionEmit = System.Reflection.Emit;

namespace MonoMod.Cil
{
	public enum MoveType
	{
		Before,
		After
	}

	public class ILLabel
	{
		public Instruction Target;
	}

	public class ILContext
	{
		public delegate void Manipulator(ILContext il);
		public ILContext(MethodDefinition method)
		{
			Method = method;
		}
		public MethodDefinition Method { get; }
		public Collection<Instruction> Instrs => Method.Body.Instructions;
		public ILLabel DefineLabel() => new ILLabel();
	}

	/// <summary>
	/// Stands between two instructions; Index is the index of the one after it (Next).
	/// </summary>
	public class ILCursor
	{
		/// <summary>
		/// The delegates that emitted calls reach, by the index their thunk loads.
		/// </summary>
		internal static readonly List<Delegate> Delegates = new List<Delegate>();
		private int index;
		private bool landedBefore; // a search after landing before a match starts past it
		public ILCursor(ILContext context)
		{
			Context = context;
		}
		public ILCursor(ILCursor other)
		{
			Context = other.Context;
			index = other.index;
			landedBefore = other.landedBefore;
		}
		public ILContext Context { get; }
		public Instruction Next => index < Context.Instrs.Count ? Context.Instrs[index] : null;
		public int Index
		{
			get => index;
			set
			{
				index = value;
				landedBefore = false;
			}
		}

		public void GotoNext(params Func<Instruction, bool>[] predicates) => GotoNext(MoveType.Before, predicates);
		public void GotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates)
		{
			if (!TryGotoNext(moveType, predicates))
			{
				throw new KeyNotFoundException("No match found for GotoNext in " + Context.Method.FullName);
			}
		}
		public bool TryGotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates)
		{
			for (int i = index + (landedBefore ? 1 : 0); i + predicates.Length <= Context.Instrs.Count; i++)
			{
				if (Matches(i, predicates))
				{
					Land(i, moveType, predicates.Length);
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Unlike MonoMod's ILCursor, this stub has no TryGotoPrev and no GotoPrev taking a
		/// MoveType; it always lands before the match.
		/// </summary>
		public void GotoPrev(params Func<Instruction, bool>[] predicates)
		{
			for (int i = Math.Min(index - 1, Context.Instrs.Count - predicates.Length); i >= 0; i--)
			{
				if (Matches(i, predicates))
				{
					Land(i, MoveType.Before, predicates.Length);
					return;
				}
			}
			throw new KeyNotFoundException("No match found for GotoPrev in " + Context.Method.FullName);
		}
		private bool Matches(int start, Func<Instruction, bool>[] predicates) => predicates.Select((predicate, j) => predicate(Context.Instrs[start + j])).All(matched => matched);
		private void Land(int start, MoveType moveType, int length)
		{
			index = moveType == MoveType.After ? start + length : start;
			landedBefore = moveType == MoveType.Before;
		}

		public void MarkLabel(ILLabel label) => label.Target = Next;

		/// <summary>
		/// Inserts before Next and leaves the cursor after what it inserted.
		/// </summary>
		public void Emit(OpCode opcode, object operand = null)
		{
			Instruction instruction = Instruction.Create(OpCodes.Nop);
			instruction.OpCode = opcode;
			instruction.Operand = operand;
			Context.Instrs.Insert(index++, instruction);
		}

		/// <summary>
		/// Emits a call of a thunk with the delegate's signature that fetches the delegate and invokes it.
		/// </summary>
		public void EmitDelegate<T>(T callback) where T : Delegate
		{
			MethodInfo invoke = typeof(T).GetMethod("Invoke");
			ParameterInfo[] parameters = invoke.GetParameters();
			var thunk = new DynamicMethod("EmitDelegate" + Delegates.Count, invoke.ReturnType, parameters.Select(p => p.ParameterType).ToArray(), typeof(ILCursor), true);
			ILGenerator il = thunk.GetILGenerator();
			il.Emit(ReflectionEmit.OpCodes.Ldsfld, typeof(ILCursor).GetField(nameof(Delegates), BindingFlags.NonPublic | BindingFlags.Static));
			il.Emit(ReflectionEmit.OpCodes.Ldc_I4, Delegates.Count);
			il.Emit(ReflectionEmit.OpCodes.Callvirt, typeof(List<Delegate>).GetMethod("get_Item"));
			il.Emit(ReflectionEmit.OpCodes.Castclass, typeof(T));
			for (short i = 0; i < parameters.Length; i++)
			{
				il.Emit(ReflectionEmit.OpCodes.Ldarg, i);
			}
			il.Emit(ReflectionEmit.OpCodes.Callvirt, invoke);
			il.Emit(ReflectionEmit.OpCodes.Ret);
			Delegates.Add(callback);
			Emit(OpCodes.Call, thunk);
		}
	}

	public static class ILPatternMatchingExt
	{
		public static bool Match(this Instruction instr, OpCode opcode) => instr.OpCode == opcode;
		public static bool MatchRet(this Instruction instr) => instr.OpCode == OpCodes.Ret;
		public static bool MatchLdstr(this Instruction instr, string value) => instr.OpCode == OpCodes.Ldstr && (string)instr.Operand == value;
		public static bool MatchLdarg(this Instruction instr, int index) => index == instr.OpCode.Code switch
		{
			Code.Ldarg_0 => 0,
			Code.Ldarg_1 => 1,
			Code.Ldarg_2 => 2,
			Code.Ldarg_3 => 3,
			Code.Ldarg_S or Code.Ldarg => ((ParameterDefinition)instr.Operand).Sequence,
			_ => -1
		};
		public static bool MatchLdfld<T>(this Instruction instr, string name) => instr.OpCode == OpCodes.Ldfld && IsMember<T>(instr.Operand, name);
		public static bool MatchLdsfld<T>(this Instruction instr, string name) => instr.OpCode == OpCodes.Ldsfld && IsMember<T>(instr.Operand, name);
		public static bool MatchCallvirt<T>(this Instruction instr, string name) => instr.OpCode == OpCodes.Callvirt && IsMember<T>(instr.Operand, name);
		// Cecil writes a nested type as Outer/Inner where reflection writes Outer+Inner.
		private static bool IsMember<T>(object operand, string name) => operand is MemberReference member && member.Name == name
			&& member.DeclaringType.FullName == typeof(T).FullName.Replace('+', '/');
	}
}

namespace MonoMod.RuntimeDetour.HookGen
{
	using HarmonyLib;

	/// <summary>
	/// For each hooked method: its IL, as every IL manipulator leaves it, compiled to a DynamicMethod is orig;
	/// each On hook wraps the one before it; Harmony's prefix calls the outermost and skips the original.
	/// </summary>
	public static class HookEndpointManager
	{
		private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.HookGen");
		private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();
		private static readonly Dictionary<MethodBase, Delegate> chains = new Dictionary<MethodBase, Delegate>();
		private static readonly Dictionary<string, ReflectionEmit.OpCode> opcodes = typeof(ReflectionEmit.OpCodes).GetFields()
			.Select(f => (ReflectionEmit.OpCode)f.GetValue(null)).ToDictionary(o => o.Name);

		public static void Add(MethodBase method, Delegate hookDelegate) => Update(method, list => list.Add(hookDelegate));
		public static void Remove(MethodBase method, Delegate hookDelegate) => Update(method, list => list.Remove(hookDelegate));
		public static void Modify(MethodBase method, Delegate callback) => Add(method, callback);
		public static void Unmodify(MethodBase method, Delegate callback) => Remove(method, callback);

		/// <summary>
		/// Builds the new chain before keeping the change, so a manipulator that throws leaves the method as it was.
		/// </summary>
		private static void Update(MethodBase method, Action<List<Delegate>> change)
		{
			var list = hooks.TryGetValue(method, out List<Delegate> old) ? new List<Delegate>(old) : new List<Delegate>();
			change(list);
			using ModuleDefinition module = ModuleDefinition.ReadModule(method.Module.Assembly.Location);
			var context = new ILContext((MethodDefinition)module.LookupToken(method.MetadataToken));
			foreach (ILContext.Manipulator manipulator in list.OfType<ILContext.Manipulator>())
			{
				manipulator(context);
			}
			List<Delegate> onHooks = list.Where(d => d is not ILContext.Manipulator).ToList();
			DynamicMethod orig = Compile(method, context.Method.Body);
			Delegate chain = orig.CreateDelegate(onHooks.Count > 0 ? OrigType(onHooks[0])
				: Expression.GetActionType(orig.GetParameters().Select(p => p.ParameterType).ToArray()));
			foreach (Delegate hook in onHooks)
			{
				ParameterExpression[] parameters = OrigType(hook).GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
				chain = Expression.Lambda(OrigType(hook), Expression.Invoke(Expression.Constant(hook), parameters.Prepend<Expression>(Expression.Constant(chain))), parameters).Compile();
			}
			if (!chains.ContainsKey(method))
			{
				harmony.Patch(method, prefix: new HarmonyMethod(typeof(HookEndpointManager).GetMethod(nameof(Prefix), BindingFlags.NonPublic | BindingFlags.Static)));
			}
			hooks[method] = list;
			chains[method] = chain;
		}

		private static Type OrigType(Delegate hook) => hook.GetType().GetMethod("Invoke").GetParameters()[0].ParameterType;

		/// <summary>
		/// Harmony leaves the hooked method's result at its default here, because the chain's
		/// return value is dropped. MonoMod's hooks hand that value back to the caller.
		/// </summary>
		private static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args)
		{
			chains[__originalMethod].DynamicInvoke(__args.Prepend(__instance).ToArray());
			return false;
		}

		/// <summary>
		/// Emits each Cecil instruction with the System.Reflection.Emit opcode of the same name, short forms as long
		/// ones; members are resolved by their token in the method's module.
		/// </summary>
		private static DynamicMethod Compile(MethodBase method, Mono.Cecil.Cil.MethodBody body)
		{
			// The declaring type is always prepended as the first parameter and the return type is
			// always void. MonoMod gives hooks on static methods no self argument and keeps the
			// method's return type.
			var dm = new DynamicMethod(method.Name, typeof(void), method.GetParameters().Select(p => p.ParameterType).Prepend(method.DeclaringType).ToArray(), method.DeclaringType, true);
			ILGenerator il = dm.GetILGenerator();
			LocalBuilder[] locals = method.GetMethodBody().LocalVariables.Select(l => il.DeclareLocal(l.LocalType)).ToArray();
			Dictionary<Instruction, Label> labels = body.Instructions.ToDictionary(i => i, i => il.DefineLabel());
			foreach (Instruction instruction in body.Instructions)
			{
				il.MarkLabel(labels[instruction]);
				string name = instruction.OpCode.Name;
				ReflectionEmit.OpCode opcode = opcodes[name.EndsWith(".s") && instruction.Operand is not sbyte ? name[..^2] : name];
				object operand = instruction.Operand is MemberReference member ? method.Module.ResolveMember(member.MetadataToken.ToInt32()) : instruction.Operand;
				switch (operand)
				{
					case null: il.Emit(opcode); break;
					case Instruction target: il.Emit(opcode, labels[target]); break;
					case ILLabel label: il.Emit(opcode, labels[label.Target]); break;
					case Instruction[] targets: il.Emit(opcode, targets.Select(t => labels[t]).ToArray()); break;
					case VariableDefinition variable: il.Emit(opcode, locals[variable.Index]); break;
					case ParameterDefinition parameter: il.Emit(opcode, (short)parameter.Sequence); break;
					case FieldInfo field: il.Emit(opcode, field); break;
					case MethodInfo called: il.Emit(opcode, called); break;
					case ConstructorInfo constructor: il.Emit(opcode, constructor); break;
					case Type type: il.Emit(opcode, type); break;
					case string text: il.Emit(opcode, text); break;
					case sbyte value: il.Emit(opcode, value); break;
					case int value: il.Emit(opcode, value); break;
					case long value: il.Emit(opcode, value); break;
					case float value: il.Emit(opcode, value); break;
					case double value: il.Emit(opcode, value); break;
				}
			}
			return dm;
		}
	}
}
