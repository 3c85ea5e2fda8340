using System;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using static  Brimeto.PacificBay.Data.XBO.XBODataSet;

namespace Brimeto.PacificBay.Data.XBO
{
    public interface IXBODataValue : IEquatable<IXBODataValue>
    {
        /// <summary>
        /// Get the value type
        /// </summary>
        XBODataSet.ValueType Type { get; }

        /// <summary>
        /// Get the value name
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Get the value object
        /// </summary>
        Object Object { get; }

        /// <summary>
        /// Get the child values
        /// </summary>
        XBODataSet Values { get; }

        /// <summary>
        /// Gives the value as type U.
        /// </summary>
        U ToSpecifcValue<U>();
    }
}
