/*
 * Edit form for one surrendered special product. A new record created without a given item gets
 * the current inspector and today's date. The BLL and the subtype list both work on the form's
 * _context. Subtypes are loaded once and sorted by name for selection. On save, the document type
 * is copied from the chosen subtype before the base save runs. Validation goes through the BLL,
 * and its result is shown by HandleValidateResult.
 */
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.Platform.DAL.Common;
using System;
using IS.DaldeNia.BLL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;


namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    /// <summary>
    /// Модель представлений для сведений о сдаче специального гос знака
    /// </summary> 
    public class SurrenderedGrzEditViewModel :
        AbstractEditViewModel<SurrenderedGrz, SurrenderedGrzDAO, IEditView>
    {
        #region Поля
        /// <summary>
        /// Bound to the form's _context in the constructor and used only for validation.
        /// </summary>
        private SurrenderedGrzBLL surrenderedGrzCRUDBLL;
        #endregion

        #region Свойства
        /// <summary>
        /// Список подтипов спец.документов
        /// </summary>
        public System.Windows.Data.ListCollectionView SubTypeCollection { get; private set; }
        #endregion

        #region Конструктор

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="executeType">Тип выполнения (добавление, редактирование и т.д.)</param>
        /// <param name="item">Сущность</param>
        /// <param name="view">Интерфейс Edit-View</param>
        public SurrenderedGrzEditViewModel(ExecuteType executeType, SurrenderedGrz item, IEditView view)
            : base(executeType, item, view)
        {
            // Defaults apply only when creating without a given item. A passed-in item keeps its
            // own values.
            if (executeType == ExecuteType.Create && item == null)
            {
                Model.Inspector_Id = Current.Inspector_Id;
                // Date drops the time of day, so the record compares by calendar day with the
                // write-off date in the list's Select mode.
                Model.SurrenderDate = DateTime.Now.Date;
            }
            surrenderedGrzCRUDBLL = new SurrenderedGrzBLL(Current.UserRights, _context);
            // Loaded once here, so subtypes added later appear only in a newly opened form.
            SubTypeCollection = new System.Windows.Data.ListCollectionView(new SubtypeBLL(Current.UserRights, _context)
                    .GetCRUDDAO()
                    .GetAll()
                    .OrderBy(x => x.Name)
                    .ToList());
        }
        #endregion

        /// <summary>
        /// Очистить серию
        /// </summary>
        public void ClearSerie()
        {
            Model.Serie = null;
        }

        #region Переопределённые методы

        protected override void SaveAndExit()
        {
            // Must run before the base save so the type is stored with the record. With no subtype
            // chosen, the type Id becomes null.
            Model.SpecialDocumentType_Id = Model.Subtype?.SpecialDocumentType_Id;
            base.SaveAndExit();
        }

        protected override bool IsValidate()
        {
            // A fresh parameter object is passed on each validation. The caller's save proceeds
            // only when IsValidate is true.
            ValidateResult result = surrenderedGrzCRUDBLL.IsValidate(Model, new BaseParamValidate());
            HandleValidateResult(result);
            return result.IsValidate;
        }

        #endregion
    }
}
