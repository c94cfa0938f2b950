// A plain stand-in for the D20RulesEngine pointer types, written for this project.
// Each engine object is handed out as a pointer to a small unmanaged struct holding a handle, made once
// (Marshal.AllocHGlobal) and never freed: the same object always gives the same pointer and back.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

#pragma warning disable 0649 // the handle is written through an int* by Handles.Ptr

namespace D20RulesEngine
{
	public struct RulesElement { internal int handle; }
	public struct CharElement { internal int handle; }
	public struct CharLoot { internal int handle; }
	public struct D20Type { internal int handle; }
	public struct D20StatAdd { internal int handle; }
	public struct D20Stat { internal int handle; }

	/// <summary>An engine object handed out through a pointer (object -> pointer).</summary>
	internal abstract class Handled
	{
		internal IntPtr Pointer;
	}

	internal static unsafe class Handles
	{
		static readonly List<Handled> objects = new List<Handled> { null }; // handle -> object; 0 is never used

		public static T* Ptr<T>(Handled o) where T : unmanaged
		{
			if (o == null)
				return null;
			if (o.Pointer == IntPtr.Zero)
			{
				o.Pointer = Marshal.AllocHGlobal(sizeof(T));
				*(int*)o.Pointer = objects.Count;
				objects.Add(o);
			}
			return (T*)o.Pointer;
		}

		public static Handled Get(void* p) => p == null ? null : objects[*(int*)p];
	}
}
