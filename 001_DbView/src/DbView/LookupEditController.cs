using System;

using DbViewDriver;

namespace DbView
{
    class LookupEditController
    {
        public LookupEditController(ISchemaInfo schemaInfo, LookupModel model)
        {
            throw new NotImplementedException();
        }
    }
}
