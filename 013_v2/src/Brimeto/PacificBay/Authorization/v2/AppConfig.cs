/*
 * Holds a name, a Guid and an optional XBO data set. All three are set only by the constructors
 * because every property setter is private.
 */
using System;
using Brimeto.PacificBay.Data.XBO;

namespace Brimeto.PacificBay.Authorization.v2
{
    public class AppConfig
    {
        private string m_name;
        private Guid m_ID;
        private XBODataSet m_values;

        public string Name
        {
            get => m_name;
            private set => m_name = value;
        }

        public Guid ID
        {
            get => m_ID;
            private set => m_ID = value;
        }

        public XBODataSet Values
        {
            get => m_values;
            private set => m_values = value;
        }

        /// <summary>
        /// Leaves Values null, so readers of Values must handle a missing data set.
        /// </summary>
        public AppConfig(string name, Guid id)
          : this(name, id, null)
        {
        }

        public AppConfig(string name, Guid id, XBODataSet values)
        {
            Name = name;
            ID = id;
            Values = values;
        }
    }
}
