using SydaDor.eMES.BaseSetting;
using SydaDor.eMES.Common.Domain;
using SydaDor.eMES.Domain.BaseSetting;
using SydaDor.eMES.Domain.DataCollect;
using SydaDor.eMES.Domain.MOModel;
using SydaDor.eMES.MOModel;
using UserControl;

namespace SydaDor.eMES.DataCollect
{
    /// <summary>
    /// A card and its current state (LastSimulation null for an unknown card).
    /// </summary>
    public class ProductInfo
    {
        public Simulation LastSimulation;
    }

    public class ActionCheckStatus
    {
        public ProductInfo ProductInfo;
    }

    /// <summary>
    /// What an action is asked to do: its type, the card, the operator, the resource and the
    /// card's state as the caller read it.
    /// </summary>
    public class ActionEventArgs
    {
        public string ActionType;
        public string RunningCard;
        public string UserCode;
        public string ResourceCode;
        public ProductInfo ProductInfo;

        public ActionEventArgs(string actionType, string runningCard, string userCode, string resourceCode, ProductInfo productInfo)
        {
            ActionType = actionType;
            RunningCard = runningCard;
            UserCode = userCode;
            ResourceCode = resourceCode;
            ProductInfo = productInfo;
        }
    }

    /// <summary>
    /// A card's translation to a new id (TranslateToCard, the IMEI).
    /// </summary>
    public class ConvertCardActionEventArgs : ActionEventArgs
    {
        public string SourceCard;
        public string TranslateToCard;
        public string IDMergeType;
        public bool IsMerge;
        public int RunningCardSequence;
        public bool IsTranslate;

        public ConvertCardActionEventArgs(string actionType, string runningCard, string sourceCard, string userCode, string resourceCode,
            ProductInfo productInfo, string translateToCard, string idMergeType, bool isMerge, int runningCardSequence, bool isTranslate)
            : base(actionType, runningCard, userCode, resourceCode, productInfo)
        {
            SourceCard = sourceCard;
            TranslateToCard = translateToCard;
            IDMergeType = idMergeType;
            IsMerge = isMerge;
            RunningCardSequence = runningCardSequence;
            IsTranslate = isTranslate;
        }
    }

    /// <summary>
    /// An NG post: its ErrorCodeGroup2ErrorCode pairs and the repair record's memo.
    /// </summary>
    public class TSActionEventArgs : ActionEventArgs
    {
        public object[] ErrorCodes;
        public object[] ErrorLocations;
        public string TSMemo;

        public TSActionEventArgs(string actionType, string runningCard, string userCode, string resourceCode, ProductInfo productInfo,
            object[] errorCodes, object[] errorLocations, string tsMemo)
            : base(actionType, runningCard, userCode, resourceCode, productInfo)
        {
            ErrorCodes = errorCodes;
            ErrorLocations = errorLocations;
            TSMemo = tsMemo;
        }
    }

    public class ActionOnLineHelper
    {
        private readonly IDomainDataProvider _domainDataProvider;

        public ActionOnLineHelper(IDomainDataProvider domainDataProvider)
        {
            _domainDataProvider = domainDataProvider;
        }

        /// <summary>
        /// One data message whose Values is object[] { ProductInfo } of the card.
        /// </summary>
        public Messages GetIDInfo(string runningCard)
        {
            ProductInfo productInfo = new ProductInfo();
            productInfo.LastSimulation = (Simulation)new DataCollectFacade(_domainDataProvider).GetSimulation(runningCard);
            Message data = new Message(MessageType.Data, string.Empty);
            data.Values = new object[] { productInfo };
            Messages messages = new Messages();
            messages.Add(data);
            return messages;
        }

        /// <summary>
        /// Success, or one error message when the route rule refuses the card at the resource.
        /// </summary>
        public Messages CheckID(ActionEventArgs args)
        {
            Messages messages = new Messages();
            ItemRoute2OP operation;
            string error = CheckRoute(args, GetSimulation(args), out operation);
            if (error != null)
            {
                messages.Add(new Message(MessageType.Error, error));
            }
            return messages;
        }

        /// <summary>
        /// The route rule: the resource's operation is on the card's route and is its next
        /// operation, and a GOOD card is not collected at the same operation again. Returns the
        /// refusal's key, or null with the operation on the route. The simulation is the card's
        /// state as GetSimulation gives it.
        /// </summary>
        public string CheckRoute(ActionEventArgs args, Simulation simulation, out ItemRoute2OP operation)
        {
            operation = null;
            if (simulation == null)
            {
                return "$CS_ID_Has_No_Simulation";
            }
            Operation2Resource operation2Resource = new BaseModelFacade(_domainDataProvider).GetOperationByResource(args.ResourceCode) as Operation2Resource;
            if (operation2Resource == null)
            {
                return "$CS_Resource_Not_Belong_To_Operation";
            }
            operation = new ItemFacade(_domainDataProvider).GetItemRoute2Operation(simulation.ItemCode, simulation.RouteCode, operation2Resource.OPCode) as ItemRoute2OP;
            if (operation == null)
            {
                return "$CS_Operation_Not_In_Route";
            }
            if (simulation.OPCode == operation.OPCode && simulation.ProductStatus == "GOOD")
            {
                return "$CS_RepeatCollect_OnOneOP";
            }
            if (simulation.NextOPCode != operation.OPCode)
            {
                return "$CS_Operation_Not_Next_Operation";
            }
            return null;
        }

        /// <summary>
        /// The card's state as the caller read it, else as stored.
        /// </summary>
        public Simulation GetSimulation(ActionEventArgs args)
        {
            if (args.ProductInfo != null && args.ProductInfo.LastSimulation != null)
            {
                return args.ProductInfo.LastSimulation;
            }
            return (Simulation)new DataCollectFacade(_domainDataProvider).GetSimulation(args.RunningCard);
        }
    }
}
