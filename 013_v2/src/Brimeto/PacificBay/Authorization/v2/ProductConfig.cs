/*
 * Holds a product's name, ID and XBO schema, fixed by the constructor. ProductConfigReader builds
 * it, and AuthorizationManager passes its Schema and ID to authorization validation.
 */
using System;
using Brimeto.PacificBay.Data.XBO;

namespace Brimeto.PacificBay.Authorization.v2
{
    public class ProductConfig
    {
        private string m_name;
        private Guid m_ID;
        private XBOSchema m_schema;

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

        public XBOSchema Schema
        {
            get => m_schema;
            private set => m_schema = value;
        }

        public ProductConfig(string name, Guid id, XBOSchema schema)
        {
            Name = name;
            ID = id;
            Schema = schema;
        }
    }
}
