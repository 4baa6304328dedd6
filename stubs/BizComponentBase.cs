// Stand-in for the adapter's component API: the adapter is the host program that parses HL7 and
// calls DoProcess on the components it loads; it is not published.
using Microsoft.Practices.EnterpriseLibrary.Data;
using NHapi.Base.Model;

namespace IxviTra.Adapter.BizComponent.Base
{
    public interface IBizComponent
    {
        string DoProcess(IMessage m);
    }

    public abstract class BaseBizComponent : IBizComponent
    {
        /// <summary>The configured "HealthCare" database.</summary>
        protected Database ctx = new DatabaseProviderFactory().Create("HealthCare");

        public abstract string DoProcess(IMessage m);
    }
}
