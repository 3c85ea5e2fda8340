/*
 * Builds delegate types and invoker objects at runtime inside a dynamic, run-only assembly, and
 * guards access to streams. DynamicDelegateFactory owns one module created in its constructor.
 * GetOrCreateDelegateType caches emitted delegate types by signature, while CreateInvoker emits a
 * fresh class on each call that holds a DynamicMethod and a delegate type and forwards to an
 * instance method of DynamicMethod. NamedValue is a mutable name holder, and StreamHelper rejects
 * a null stream before passing it to StreamUnwrapper.ReadActual.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using System.Text;
using System.Runtime.InteropServices;

/// <summary>
/// Holds a single settable name, stored exactly as given.
/// </summary>
internal class NamedValue
{
    private string _name;

    /// <summary>
    /// Default constructor.
    /// </summary>
    /// <param name="name">A string containing a name.</param>
    public NamedValue(string name)
    {
        _name = name;
    }

    /// <summary>
    /// Property containing a name.
    /// </summary>
    public string Name
    {
        get
        {
            return _name;
        }
        set
        {
            _name = value;
        }
    }
}
/// <summary>
/// Every type this factory emits goes into the one module created by its constructor, so type names
/// passed to DefineType share that module's namespace.
/// </summary>
internal sealed class DynamicDelegateFactory
{
    public Module HostModule;

    /// <summary>
    /// Maps signature keys from GetCacheKeyType to emitted delegate types.
    /// </summary>
    Hashtable _delegateCache;

    ModuleBuilder _module = null;

    public DynamicDelegateFactory()
    {
        _delegateCache = new Hashtable();

        // A fresh GUID gives each factory's assembly and module a distinct name; Run access means
        // the assembly can be executed but not saved.
        string name = Guid.NewGuid().ToString();
        AssemblyName an = new AssemblyName(name);
        an.Version = new Version(1, 0, 0, 0);
        AssemblyBuilder asm = AppDomain.CurrentDomain.DefineDynamicAssembly(an, AssemblyBuilderAccess.Run);

        _module = asm.DefineDynamicModule(name, false);

        Module[] modules = _module.Assembly.GetModules();
        HostModule = modules[0];
    }

    /// <summary>
    /// The cache key ignores typename, so a later request with the same signature returns the type
    /// emitted under the first name.
    /// </summary>
    internal Type GetOrCreateDelegateType(string typename, Type returntype, Type[] parameters)
    {
        string key = GetCacheKeyType(returntype, parameters);
        Type t = (Type)_delegateCache[key];
        if (t != null)
        {
            return t;
        }

        t = CreateDelegateTypeInternal(typename, returntype, parameters);
        _delegateCache[key] = t;

        return t;
    }

    internal Object CreateInvoker(DynamicMethod method, Type DynamicDelegate)
    {
        // Each call defines a new public sealed type with a GUID name, so repeated calls add types
        // to the module instead of reusing one.
        string name = Guid.NewGuid().ToString();
       
        TypeBuilder type = _module.DefineType(name, TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass
    , typeof(object));

        // The field names are the first four and the next four characters of the GUID string,
        // which keeps them distinct within the type.
        FieldBuilder fDynamicMethod = type.DefineField(name.Substring(0, 4), typeof(DynamicMethod), FieldAttributes.Private);
        FieldBuilder fDynamicDelegate = type.DefineField(name.Substring(4, 4), typeof(Type), FieldAttributes.Private);

        ConstructorBuilder ctor = type.DefineConstructor(
            MethodAttributes.Public | MethodAttributes.HideBySig
            , CallingConventions.Standard, new Type[] { typeof(DynamicMethod), typeof(Type) });

        ConstructorInfo baseCtor = typeof(Object).GetConstructor(new Type[0]);

        #region IL construction
        // Constructor IL: call object's constructor, then store argument 1 in the method field and
        // argument 2 in the type field.
        ILGenerator generator = ctor.GetILGenerator();
        generator.Emit(OpCodes.Ldarg_0);
        generator.Emit(OpCodes.Call, baseCtor);
        generator.Emit(OpCodes.Ldarg_0);
        generator.Emit(OpCodes.Ldarg_1);
        generator.Emit(OpCodes.Stfld, fDynamicMethod);
        generator.Emit(OpCodes.Ldarg_0);
        generator.Emit(OpCodes.Ldarg_2);
        generator.Emit(OpCodes.Stfld, fDynamicDelegate);
        generator.Emit(OpCodes.Ret);

        // The emitted method takes one object and returns a Delegate; it pushes the stored method,
        // the stored type and that argument, then makes a virtual call to the DynamicMethod
        // instance method found by reflection with a (Type, object) signature.
        generator = type.DefineMethod(method.Name, MethodAttributes.Public | MethodAttributes.HideBySig,
            typeof(Delegate), new Type[] { typeof(Object) }).GetILGenerator();

        MethodInfo info = typeof(DynamicMethod).GetMethod("EUOXaMZQ3W2wv18/fGXxZX0fEhXMeLcIpNyfwwkBgSk", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[] { typeof(Type), typeof(object) }, null);

        generator.Emit(OpCodes.Ldarg_0);
        generator.Emit(OpCodes.Ldfld, fDynamicMethod);
        generator.Emit(OpCodes.Ldarg_0);
        generator.Emit(OpCodes.Ldfld, fDynamicDelegate);
        generator.Emit(OpCodes.Ldarg_1);
        generator.Emit(OpCodes.Callvirt, info);
        generator.Emit(OpCodes.Ret);

        #endregion

        // Created through the constructor emitted above, which receives the method and the
        // delegate type in that order.
        return Activator.CreateInstance(type.CreateType(), new Object[] { method, DynamicDelegate });
    }

    /// <summary>
    /// A delegate type needs a runtime-implemented constructor taking (object, IntPtr) and a
    /// runtime-implemented method with the target signature; the runtime supplies both bodies, so
    /// no IL is emitted.
    /// </summary>
    Type CreateDelegateTypeInternal(string typename, Type returntype, Type[] parameters)
    {
        TypeBuilder delegatebuilder;

        delegatebuilder = _module.DefineType(typename, TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass
            , typeof(MulticastDelegate));

        delegatebuilder
            .DefineMethod("WAg9gCZcxnStEdJrVSzC0V0fV8TzLvU1A+D2QQ5UWpI",
            MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
            returntype, parameters).SetImplementationFlags(MethodImplAttributes.Runtime);

        delegatebuilder
            .DefineConstructor(MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.RTSpecialName,
                CallingConventions.Standard, new Type[] { typeof(object), typeof(IntPtr) }).SetImplementationFlags(MethodImplAttributes.Runtime);

        return delegatebuilder.CreateType();
    }



    /// <summary>
    /// Concatenates full type names without separators; for example, an int return with string and
    /// bool parameters gives "System.Int32System.StringSystem.Boolean". With no parameters the key
    /// is just the return type's name.
    /// </summary>
    private static string GetCacheKeyType(Type returntype, Type[] par)
    {
        if (par.Length == 0)
        {
            return returntype.FullName;
        }

        StringBuilder key = new StringBuilder();

        key.Append(returntype.FullName);

        foreach (Type t in par)
        {
            key.Append(t.FullName);
        }

        return key.ToString();
    }
}
internal sealed class StreamHelper
{
    internal static Stream PrepareStream(Stream stream)
    {
        // A null stream fails with InvalidOperationException and never reaches StreamUnwrapper.
        if (stream == null)
            throw new InvalidOperationException("eK0Ry7UB4jIUxWP6y5PMP7eZc/a5T4oMV3qa28aR7ao");
        return StreamUnwrapper.ReadActual(stream);
    }
}
