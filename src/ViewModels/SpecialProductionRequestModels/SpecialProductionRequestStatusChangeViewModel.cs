/*
 * Records a new status for one special-production request. The constructor loads every status type
 * for selection and stamps the change date, the request id and the current inspector onto the
 * model. Validation goes to a business-logic object built with the user's rights and this view
 * model's context, with the request id passed in a parameter object.
 */
using System;
using System.Collections.Generic;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.BLL.SpecialDocument;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels.SpecialProductionRequestModels
{
    public class SpecialProductionRequestStatusChangeViewModel : AbstractEditViewModel<SpecialProductionRequestStatus, SpecialProductionRequestStatusDAO, IEditView>
    {
        private SpecialProductionRequestStatusChangeBLL specialProductionRequestStatusChangeBLL;
        private SpecialProductionRequestStatusChangeParamValidate specialProductionRequestStatusChangeParamValidate;

        public List<SpecialProductionRequestStatusType> StatusTypes { get; set; }

        public SpecialProductionRequestStatusChangeViewModel(ExecuteType executeType, long requestId, SpecialProductionRequestStatus item, IEditView view) : base(executeType, item, view)
        {
            StatusTypes = GetDAO<SpecialProductionRequestStatusTypeDAO>().GetAll();

            Model.ChangeDate = DateTime.Now;
            Model.SpecialProductionRequest_Id = requestId;
            Model.Inspector_Id = Current.Inspector_Id;

            specialProductionRequestStatusChangeBLL = new SpecialProductionRequestStatusChangeBLL(Current.UserRights, _context);
            specialProductionRequestStatusChangeParamValidate = new SpecialProductionRequestStatusChangeParamValidate() { SpecialProductionRequestId = requestId };
        }

        protected override bool IsValidate()
        {
            // The BLL result is handed to HandleValidateResult whether or not it passed. Base
            // validation runs only when the BLL check succeeds, because && stops at the first
            // false.
            var validateResult = specialProductionRequestStatusChangeBLL.IsValidate(Model, specialProductionRequestStatusChangeParamValidate);

            HandleValidateResult(validateResult, false);

            return validateResult.IsValidate && base.IsValidate();
        }
    }
}
