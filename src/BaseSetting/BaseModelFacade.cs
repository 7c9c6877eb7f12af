/*
 * Looks up base-setting records through FacadeHelper. Each facade method passes a domain type, or
 * a full select, with a where clause using :name markers. It also passes the values in the order
 * those markers appear in the text. It gets back the first matching row mapped onto that type, or
 * the first column as text, and null when nothing matches.
 */
using SydaDor.eMES.Common;
using SydaDor.eMES.Common.Domain;
using SydaDor.eMES.Domain.BaseSetting;

namespace SydaDor.eMES.BaseSetting
{
    public class BaseModelFacade
    {
        private readonly FacadeHelper _helper;

        public BaseModelFacade(IDomainDataProvider domainDataProvider)
        {
            _helper = new FacadeHelper(domainDataProvider);
        }

        public object GetResource(string resourceCode)
        {
            // The resource code is bound to the :rescode marker.
            return _helper.GetObject(typeof(Resource), "rescode = :rescode", resourceCode);
        }

        public object GetOrg(int organizationID)
        {
            return _helper.GetObject(typeof(Organization), "orgid = :orgid", organizationID);
        }

        /// <summary>
        /// The operation the resource belongs to, as its Operation2Resource, or null.
        /// </summary>
        public object GetOperationByResource(string resourceCode)
        {
            // The order by matters when a resource belongs to several operations: the first row,
            // by operation code, is the one returned.
            return _helper.GetObject(typeof(Operation2Resource), "rescode = :rescode order by opcode", resourceCode);
        }

        public object GetOperation2Resource(string opCode, string resourceCode)
        {
            // The values follow the markers' order, operation code first and resource code second.
            return _helper.GetObject(typeof(Operation2Resource), "opcode = :opcode and rescode = :rescode", opCode, resourceCode);
        }
    }

    public class SystemSettingFacade
    {
        private readonly FacadeHelper _helper;

        public SystemSettingFacade(IDomainDataProvider domainDataProvider)
        {
            _helper = new FacadeHelper(domainDataProvider);
        }

        /// <summary>
        /// The alias of a system parameter of a parameter group, or null.
        /// </summary>
        public string GetParameterAlias(string parameterGroupCode, string parameterCode)
        {
            // When several rows match, GetString returns the alias of the first one the query
            // yields.
            return _helper.GetString("select paramalias from tblsysparam where paramgroupcode = :paramgroupcode and paramcode = :paramcode",
                parameterGroupCode, parameterCode);
        }
    }
}
