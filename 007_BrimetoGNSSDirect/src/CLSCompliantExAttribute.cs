/*
 * Declares a marker attribute that can be placed once on any target, is inherited by derived
 * targets, and is visible to COM.
 */
using System;
using System.Runtime.InteropServices;

[Serializable]
[AttributeUsage (AttributeTargets.All, Inherited = true, AllowMultiple = false)]
[ComVisible (true)]
public sealed class CLSCompliantExAttribute : Attribute {
	public CLSCompliantExAttribute (bool isCompliant)
	{
	}

	public bool IsCompliant {
		get {
			// Returns false whatever value was passed to the constructor, because that argument is
			// never stored.
			return false;
		}
	}
}
