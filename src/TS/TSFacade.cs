/*
 * Reads a card's repair record and error-code records through FacadeHelper.GetObject, passing a
 * where clause with :name markers and the values in that order. Each facade keeps its own
 * FacadeHelper, built from the provider it was given.
 */
using SydaDor.eMES.Common;
using SydaDor.eMES.Common.Domain;
using SydaDor.eMES.Domain.TSModel;

namespace SydaDor.eMES.TS
{
    public class TSFacade
    {
        private readonly FacadeHelper _helper;

        public TSFacade(IDomainDataProvider domainDataProvider)
        {
            _helper = new FacadeHelper(domainDataProvider);
        }

        /// <summary>
        /// The card's newest repair record, or null.
        /// </summary>
        public object GetCardLastTSRecord(string runningCard)
        {
            // The ordering puts the highest rcardseq first and breaks ties by the latest mdate,
            // then mtime, so a later sequence wins over a later date.
            return _helper.GetObject(typeof(Domain.TS.TS), "rcard = :rcard order by rcardseq desc, mdate desc, mtime desc", runningCard);
        }
    }
}

namespace SydaDor.eMES.TSModel
{
    public class TSModelFacade
    {
        private readonly FacadeHelper _helper;

        public TSModelFacade(IDomainDataProvider domainDataProvider)
        {
            _helper = new FacadeHelper(domainDataProvider);
        }

        public object GetErrorCode(string errorCode)
        {
            return _helper.GetObject(typeof(ErrorCode), "ecode = :ecode", errorCode);
        }

        /// <summary>
        /// The error code in a group assigned to the model, or null.
        /// </summary>
        public object GetErrorCodeGroupByModelAndErrorCode(string errorCode, string modelCode)
        {
            // Only groups linked to the model in tblmodel2ecg qualify; when the code sits in
            // several of them, ordering by ecgcode puts the lowest group code first.
            return _helper.GetObject(typeof(ErrorCodeGroup2ErrorCode),
                "ecode = :ecode and ecgcode in (select ecgcode from tblmodel2ecg where modelcode = :modelcode) order by ecgcode",
                errorCode, modelCode);
        }
    }
}
