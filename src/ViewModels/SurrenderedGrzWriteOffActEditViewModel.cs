/*
 * Edits one SurrenderedGrzWriteOffAct together with the SurrenderedGrz records attached to it. The
 * constructor loads the attached records, or an empty list for a new act, into
 * WriteOffItemDataCollection. For a brand-new act it also fills in the inspector, a write-off date
 * at the end of today and a number for the inspectorate. Toolbar commands add one record picked in
 * SurrenderedGrzDataWinForm, add every not-yet-listed record that GetNotWriteOff returns for the
 * write-off date, or remove the selected record while remembering its Id in DeWriteOffGrz.
 * SaveChanges saves the act through the base class, clears WriteOffAct_Id on removed records, sets
 * it to Model.Id on listed ones, then saves the context again. Validation and both print methods
 * read the same underlying list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using IS.DaldeNia.BLL.Common;
using IS.DaldeNia.BLL.SpecialDocument;
using IS.DaldeNia.BLL.SpecialDocument.Param;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.ViewModels.Controls;
using IS.DaldeNia.UI.SpecialDocument.WinForms;
using IS.DaldeNia.DAL.Common;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public class SurrenderedGrzWriteOffActEditViewModel : AbstractEditViewModel<SurrenderedGrzWriteOffAct, SurrenderedGrzWriteOffActDAO, IEditView>
    {
        /// <summary>
        /// Business object used only by IsValidate, which checks Model together with the parameter
        /// object below.
        /// </summary>
        private readonly SurrenderedGrzWriteOffActBLL surrenderedGrzWriteOffActCRUDBLL;
        /// <summary>
        /// Parameter object for validation; its WriteOffItemDataCollection is bound lazily on the
        /// first IsValidate call.
        /// </summary>
        private readonly SurrenderedGrzWriteOffActParamValidate surrenderedGrzWriteOffActParamValidate;

        #region Constructors

        public SurrenderedGrzWriteOffActEditViewModel(ExecuteType executeType, SurrenderedGrzWriteOffAct item,
            IEditView view)
            : base(executeType, item, view)
        {
            List<SurrenderedGrz> displayItems;
            // Attached records are fetched by the act's Id only when editing or viewing an
            // existing item; Insert or a null item starts from an empty list.
            if (executeType != ExecuteType.Insert && item != null)
            {
                var surrenderedGrzDAO = new SurrenderedGrzDAO(_context);
                displayItems = surrenderedGrzDAO.GetByWriteOffAct(item.Id);
            }
            else
            {
                displayItems = new List<SurrenderedGrz>();
            }

            // The view wraps displayItems directly, so IsValidate and the print methods can cast
            // SourceCollection back to List<SurrenderedGrz>; giving the view another list type
            // would break those casts.
            WriteOffItemDataCollection = new RangeListCollectionView((System.Collections.IList)displayItems);
            // Defaults apply only to a fresh Insert with no item passed in; an Insert that
            // receives an item keeps that item's values.
            if (executeType == ExecuteType.Insert && item == null)
            {
                Model.Inspector_Id = Current.Inspector_Id;
                // The date is set to the end of today; Add and AddAllSurrended both need it and
                // refuse to run without it.
                Model.WriteOffDate = DateHelper.EndOfDay(DateTime.Now.Date);
                // The number comes from Client.GetMaxNumberOnInspectorateId for the current
                // inspectorate and is used exactly as returned.
                Model.Number = Client.GetMaxNumberOnInspectorateId(Current.Inspectorate_Id);
            }
            // The toolbar can be built before the business objects exist, because the commands
            // only call UserHasRights, which needs _context alone.
            CreateToolBar();
            // Starts empty for each view model; Delete appends to it and SaveChanges reads it.
            DeWriteOffGrz = new List<Int64>();

            surrenderedGrzWriteOffActCRUDBLL = new SurrenderedGrzWriteOffActBLL(Current.UserRights, _context);
            surrenderedGrzWriteOffActParamValidate = new SurrenderedGrzWriteOffActParamValidate();
        }

        #endregion

        #region ToolBar

        /// <summary>
        /// Clears Bars first, so calling it again rebuilds a single bar instead of stacking
        /// duplicate commands.
        /// </summary>
        protected void CreateToolBar()
        {
            Bars.Clear();
            var barModel = new BarModel();
            Bars.Add(barModel);

            barModel.Commands.Add(AddCommand);
            barModel.Commands.Add(DeleteCommand);
            barModel.Commands.Add(AddAllSurrendedCommand);
        }

        #region Команды

        protected MyCommand _addCommand;
        protected MyCommand AddCommand
        {
            // Created on first access and cached, so the bar and any later readers share one
            // command instance.
            get { return _addCommand ?? (_addCommand = CreateAddCommand(Add, true)); }
        }

        protected MyCommand _deleteCommand;
        protected MyCommand DeleteCommand
        {
            get { return _deleteCommand ?? (_deleteCommand = CreateDeleteCommand(Delete, true)); }
        }

        private MyCommand _addAllSurrendedCommand;
        private MyCommand AddAllSurrendedCommand
        {
            get
            {
                return _addAllSurrendedCommand ??
                       (_addAllSurrendedCommand = CreateAddAllSurrendedCommand(AddAllSurrended, true));
            }
        }

        #endregion

        #region Команды панели инструментов

        protected string AddCaption
        {
            get { return "Добавить"; }
        }

        protected string DeleteCaption
        {
            get { return "Удалить"; }
        }

        private string AddAllSurrendedCaption
        {
            get { return "Добавить все сданные и несписанные бланки"; }
        }

        #endregion

        #region Создание комманды панели инструментов

        /// <summary>
        /// Both branches pass UserHasRights("IN") as the command's second argument and use the same
        /// icons; withCaption only decides whether Caption is set. This file always calls it with
        /// true.
        /// </summary>
        protected MyCommand CreateAddCommand(Action action, bool withCaption)
        {
            return withCaption
                       ? new MyCommand(action, UserHasRights("IN"))
                       {
                           Caption = AddCaption,
                           LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/add2_32.png"),
                           SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/add2_16.png")
                       }
                       : new MyCommand(action, UserHasRights("IN"))
                             {
                                 LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/add2_32.png"),
                                 SmallGlyph =
                                     BarIconHelper.GetGlyph("/Images/Icons16/add2_16.png")
                             };
        }

        /// <summary>
        /// Same pattern as CreateAddCommand, but the right checked is "DL" and the icons are the
        /// delete ones.
        /// </summary>
        protected MyCommand CreateDeleteCommand(Action action, bool withCaption)
        {
            return withCaption
                       ? new MyCommand(action, UserHasRights("DL"))
                       {
                           Caption = DeleteCaption,
                           LargeGlyph =
                               BarIconHelper.GetGlyph("/Images/Icons32/delete2_32.png"),
                           SmallGlyph =
                               BarIconHelper.GetGlyph("/Images/Icons16/delete2_16.png")
                       }
                       : new MyCommand(action, UserHasRights("DL"))
                             {
                                 LargeGlyph =
                                     BarIconHelper.GetGlyph(
                                         "/Images/Icons32/delete2_32.png"),
                                 SmallGlyph =
                                     BarIconHelper.GetGlyph("/Images/Icons16/delete2_16.png")
                             };
        }

        /// <summary>
        /// Checks the same "IN" right as single add, so a user who may add one record may also add
        /// them all.
        /// </summary>
        protected MyCommand CreateAddAllSurrendedCommand(Action action, bool withCaption)
        {
            return withCaption
                       ? new MyCommand(action, UserHasRights("IN"))
                       {
                           Caption = AddAllSurrendedCaption,
                           LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/document_error_32.png"),
                           SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/document_error_16.png")
                       }
                       : new MyCommand(action, UserHasRights("IN"))
                       {
                           LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/document_error_32.png"),
                           SmallGlyph =
                               BarIconHelper.GetGlyph("/Images/Icons16/document_error_16.png")
                       };
        }

        #endregion

        #endregion

        /// <summary>
        /// Rights are looked up against the table name of SurrenderedGrzWriteOffAct, not
        /// SurrenderedGrz, so rights on the act table govern editing its list.
        /// </summary>
        private bool UserHasRights(string right)
        {
            return Current.UserHasRights(_context.GetTableName<SurrenderedGrzWriteOffAct>(), right);
        }

        #region Команды панели инструментов

        protected void Add()
        {
            // The picker is built from the write-off date, so a missing date stops here with a
            // message and opens nothing.
            if (!Model.WriteOffDate.HasValue)
            {
                _view.ShowMessage("Укажите дату списания!", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            var surrenderedGrzDataWinForm = new SurrenderedGrzDataWinForm(Model.WriteOffDate.Value);
            // The callback receives the picked record. A record whose Id is already listed is
            // rejected with a message built from its document type name (or a generic word when
            // the type is null), its series and its masked number.
            surrenderedGrzDataWinForm.Execute(DataFormExecuteType.Creating, item =>
                                                                            {
                                                                                foreach (SurrenderedGrz surrenderedGrz
                                                                                    in WriteOffItemDataCollection)
                                                                                {
                                                                                    if (item.Id == surrenderedGrz.Id)
                                                                                    {
                                                                                        _view.ShowMessage(
                                                                                            (item.SpecialDocumentType != null
                                                                                                 ? item.
                                                                                                       SpecialDocumentType
                                                                                                       .Name
                                                                                                 : "Бланк") + " "
                                                                                            + item.Serie + " " +
                                                                                            item.NumberWithMask +
                                                                                            " уже добавлен в акт списания!",
                                                                                            MessageBoxButton.OK,
                                                                                            MessageBoxImage.Hand);
                                                                                        return;
                                                                                    }
                                                                                }
                                                                                // AddNewItem followed by CommitNew finishes the
                                                                                // insertion in the view; leaving CommitNew out would
                                                                                // keep the view in add mode.
                                                                                WriteOffItemDataCollection.AddNewItem(item);
                                                                                WriteOffItemDataCollection.CommitNew();
                                                                            });
        }

        protected void Delete()
        {
            // With no current item there is nothing to remove, so no confirmation is shown.
            if (SelectedItem == null)
                return;
            if (_view.ShowMessage("Удалить бланк из акта списания?", MessageBoxButton.OKCancel,
                                         MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                // Only the in-memory list changes here; the database link is cleared in
                // SaveChanges. If the same record is added back later, SaveChanges clears the link
                // and then sets it again, so the record ends up linked.
                DeWriteOffGrz.Add(SelectedItem.Id);
                WriteOffItemDataCollection.Remove(SelectedItem);
            }
        }

        private void AddAllSurrended()
        {
            if (!Model.WriteOffDate.HasValue)
            {
                _view.ShowMessage("Укажите дату списания!", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            SurrenderedGrzDAO surrenderedGrzDAO = new SurrenderedGrzDAO(_context);
            // Queries by the date part only, because WriteOffDate normally carries an end-of-day
            // time.
            List<SurrenderedGrz> notWriteOffSurrendedGrzS = surrenderedGrzDAO.GetNotWriteOff(Model.WriteOffDate.Value.Date);

            List<SurrenderedGrz> surrendedGrzS = new List<SurrenderedGrz>();
            // Keeps only candidates whose Id is not already listed. For example, if the query
            // returns Ids 5, 7 and 9 and 7 is listed, only 5 and 9 are appended.
            foreach (SurrenderedGrz surrenderedGrz in notWriteOffSurrendedGrzS)
            {
                bool isContains = false;
                foreach (SurrenderedGrz writeOffSurrenderedGrz in WriteOffItemDataCollection)
                {
                    if (surrenderedGrz.Id == writeOffSurrenderedGrz.Id)
                    {
                        isContains = true;
                        break;
                    }
                }
                if(!isContains)
                    surrendedGrzS.Add(surrenderedGrz);
            }
            // Appends to the existing entries rather than replacing them, so records picked by
            // hand stay in place.
            WriteOffItemDataCollection.AddRangeWithoutClear(surrendedGrzS);
        }

        #endregion

        #region Коллекции

        public RangeListCollectionView WriteOffItemDataCollection { get; protected set; }

        /// <summary>
        /// Returns the view's current item as SurrenderedGrz, or null when nothing is current;
        /// Trace.Assert flags an item of any other type.
        /// </summary>
        protected virtual SurrenderedGrz SelectedItem
        {
            get
            {
                if (WriteOffItemDataCollection.CurrentItem != null)
                {
                    var item = WriteOffItemDataCollection.CurrentItem as SurrenderedGrz;
                    Trace.Assert(item != null, "Объект коллекции имеет неверный тип.");
                    return item;
                }
                return null;
            }
        }

        #endregion

        #region Список для хранения бланков которые должны удалить

        /// <summary>
        /// Ids of records removed during this editing session; SaveChanges clears their act link.
        /// </summary>
        private List<Int64> DeWriteOffGrz { get; set; }

        #endregion

        protected override void SaveChanges()
        {
            // The act itself is saved through the base class before any record links are touched.
            base.SaveChanges();
            var surrenderedGrzDAO = new SurrenderedGrzDAO(_context);
            // Removed records are unlinked first so that the loop below wins for any record that
            // was removed and then re-added.
            foreach (Int64 id in DeWriteOffGrz)
            {
// ReSharper disable PossibleNullReferenceException
                surrenderedGrzDAO.GetById(id).WriteOffAct_Id = null;
// ReSharper restore PossibleNullReferenceException
            }
            // Every listed record, including ones already linked, is set to point at Model.Id.
            foreach (object obj in WriteOffItemDataCollection)
            {
// ReSharper disable PossibleNullReferenceException
                surrenderedGrzDAO.GetById((obj as SurrenderedGrz).Id).WriteOffAct_Id = Model.Id;
// ReSharper restore PossibleNullReferenceException
            }
            // A second save is needed because the link changes were made after base.SaveChanges
            // ran.
            _context.SaveChanges();
        }

        #region Validation

        protected override bool IsValidate()
        {
            // The list is bound only once, on the first call, and the same reference is reused on
            // later calls.
            if (surrenderedGrzWriteOffActParamValidate.WriteOffItemDataCollection == null)
            {
                surrenderedGrzWriteOffActParamValidate.WriteOffItemDataCollection =
                    (List<SurrenderedGrz>)WriteOffItemDataCollection.SourceCollection;
            }
            ValidateResult validationResultList = surrenderedGrzWriteOffActCRUDBLL.IsValidate(Model,
                surrenderedGrzWriteOffActParamValidate);

            HandleValidateResult(validationResultList, false);
            // HandleValidateResult receives the result before the flag is returned, so callers get
            // both the reported messages and a yes/no answer.
            return validationResultList.IsValidate;
        }
        #endregion
        #region Печать

        /// <summary>
        /// Prints nothing unless validation passes. Reads option values 13 and 3 for the current
        /// inspectorate through a new OptionBLL on its own UnitOfWork(false), then passes them with
        /// the act, the inspectorate's long print name, the listed records and the template type.
        /// </summary>
        public void PrintWriteOff()
        {
            if(!IsValidate())return;
            var optionBLL = new OptionBLL(Current.UserRights, new UnitOfWork(false));
            var firstPersonPost = optionBLL.Get(Current.Inspectorate_Id, 13).ValueData;
            var secondPersonPost = optionBLL.Get(Current.Inspectorate_Id, 3).ValueData;
            SpecialDocumentReportManager.PrintSurrenderGrzWriteOffAct(Model, Current.Inspectorate.LongPrintName,
                firstPersonPost, secondPersonPost, (List<SurrenderedGrz>)WriteOffItemDataCollection.SourceCollection, ClientOptionManager.TemplatesType);
        }

        /// <summary>
        /// Same steps as PrintWriteOff, but the data goes to PrintSurrenderedGrzWriteOffOrder52.
        /// </summary>
        public void PrintWriteOffOrder52()
        {
            if (!IsValidate()) return;
            var optionBLL = new OptionBLL(Current.UserRights, new UnitOfWork(false));
            var firstPersonPost = optionBLL.Get(Current.Inspectorate_Id, 13).ValueData;
            var secondPersonPost = optionBLL.Get(Current.Inspectorate_Id, 3).ValueData;
            SpecialDocumentReportManager.PrintSurrenderedGrzWriteOffOrder52(Model, Current.Inspectorate.LongPrintName,
                firstPersonPost, secondPersonPost, (List<SurrenderedGrz>)WriteOffItemDataCollection.SourceCollection, ClientOptionManager.TemplatesType);
        }
        #endregion
        /// <summary>
        /// Performs the same duplicate-by-Id check, message and AddNewItem/CommitNew sequence as
        /// the callback inside Add.
        /// </summary>
        private void AddWriteOffItem(SurrenderedGrz item)
        {
            foreach (SurrenderedGrz surrenderedGrz in WriteOffItemDataCollection)
            {
                if (item.Id == surrenderedGrz.Id)
                {
                    _view.ShowMessage((item.SpecialDocumentType != null
                                           ? item.
                                                 SpecialDocumentType
                                                 .Name
                                           : "Бланк") + " "
                                      + item.Serie + " " +
                                      item.NumberWithMask +
                                      " уже добавлен в акт списания!",
                                      MessageBoxButton.OK,
                                      MessageBoxImage.Hand);
                    return;
                }
            }
            WriteOffItemDataCollection.AddNewItem(item);
            WriteOffItemDataCollection.CommitNew();
        }
    }
}
