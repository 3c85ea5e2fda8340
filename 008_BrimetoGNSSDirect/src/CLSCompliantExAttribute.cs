/*
 * Attribute that wraps a System.CLSCompliantAttribute and exposes its flag through IsCompliant;
 * the wrapped instance is built once in the constructor.
 */
using System;

[AttributeUsage(AttributeTargets.All)]
[Serializable]
[System.Runtime.InteropServices.ComVisible(true)]
public sealed class CLSCompliantExAttribute : Attribute
{
    private CLSCompliantAttribute _internalAttribue;

    public CLSCompliantExAttribute(bool isCompliant)
    {
        _internalAttribue = new CLSCompliantAttribute(isCompliant);
    }

    public bool IsCompliant
    {
        get { return _internalAttribue.IsCompliant; }
    }
}
