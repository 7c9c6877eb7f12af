/*
 * Translates between a serial and the running card it was loaded on, using TBLONWIPITEM rows with
 * actiontype '0', and reads a card's simulation, latest simulation report and card transfer rows.
 * Every query goes through one FacadeHelper built on the injected data provider, with named
 * placeholders bound in the order the arguments are passed. MaterialFacade only forwards its
 * report lookup to a new DataCollectFacade on the same provider.
 */
using SydaDor.eMES.Common;
using SydaDor.eMES.Common.Domain;
using SydaDor.eMES.DataCollect;
using SydaDor.eMES.Domain.DataCollect;

namespace SydaDor.eMES.DataCollect
{
    public class DataCollectFacade
    {
        private readonly FacadeHelper _helper;

        public DataCollectFacade(IDomainDataProvider domainDataProvider)
        {
            _helper = new FacadeHelper(domainDataProvider);
        }

        /// <summary>
        /// The running card the serial was loaded on (of the work order, when given), else the
        /// serial itself.
        /// </summary>
        public string GetTSN(string sn, string moCode)
        {
            // A null or empty work order drops the mocode filter, so the card is searched across
            // all work orders.
            string tsn = string.IsNullOrEmpty(moCode)
                ? _helper.GetString("select rcard from tblonwipitem where mcard = :mcard and actiontype = '0'", sn)
                : _helper.GetString("select rcard from tblonwipitem where mcard = :mcard and actiontype = '0' and mocode = :mocode", sn, moCode);
            // Falling back to the input means a serial with no loading row, say "S1", comes back
            // as "S1" itself.
            return string.IsNullOrEmpty(tsn) ? sn : tsn;
        }

        /// <summary>
        /// The serial loaded on the running card, else the card itself.
        /// </summary>
        public string GetSN(string tsn)
        {
            string sn = _helper.GetString("select mcard from tblonwipitem where rcard = :rcard and actiontype = '0'", tsn);
            return string.IsNullOrEmpty(sn) ? tsn : sn;
        }

        public object GetSimulation(string runningCard)
        {
            return _helper.GetObject(typeof(Simulation), "rcard = :rcard", runningCard);
        }

        public SimulationReport GetLastSimulationReport(string runningCard)
        {
            // Sorting by RCARDSEQ descending puts the highest sequence first; when no row comes
            // back, the cast of null yields null instead of throwing.
            return (SimulationReport)_helper.GetObject(typeof(SimulationReport), "rcard = :rcard order by rcardseq desc", runningCard);
        }

        public object GetOnWIPCardTransferBy(string runningCard, string moCode)
        {
            return _helper.GetObject(typeof(OnWIPCardTransfer), "rcard = :rcard and mocode = :mocode", runningCard, moCode);
        }

        public OnWIPCardTransfer CreateNewOnWIPCardTransfer()
        {
            return new OnWIPCardTransfer();
        }
    }
}

namespace SydaDor.eMES.Material
{
    public class MaterialFacade
    {
        private readonly IDomainDataProvider _domainDataProvider;

        public MaterialFacade(IDomainDataProvider domainDataProvider)
        {
            _domainDataProvider = domainDataProvider;
        }

        public object GetLastSimulationReport(string runningCard)
        {
            // A fresh facade per call keeps no state beyond the provider, so nothing is shared
            // between calls.
            return new DataCollectFacade(_domainDataProvider).GetLastSimulationReport(runningCard);
        }
    }
}
