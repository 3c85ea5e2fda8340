using System;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Annotations
{
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default combines 1, 2 and 4, giving 7.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <remarks> Use from code. </remarks>
        Access = 1,

        /// <remarks> Value is assigned. </remarks>
        Assign = 2,

        /// <remarks> Type is created with constructor signature no known at build time (Activator.CreateInstance, <br> DI containers)</br></remarks>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <remarks> Type is created without constructor signature known at build time (e.g. by DI container)</remarks>
        InstantiatedNoFixedConstructorSignature = 8
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Itself is 1 and Members is 2, so WithMembers is 3.
        /// </summary>
        Default = Itself,

        /// <summary>
        /// <para>Members of entity marked with attribute are considered used.</para>
        /// </summary>
        Members = 2,

        /// <summary>
        /// <para>Entity marked with attribute and all its members considered used.</para>
        /// </summary>
        WithMembers = Itself | Members,

        /// <summary>
        /// <para>Entity marked with attribute is considered used.</para>
        /// </summary>
        Itself = 1
    }
}
