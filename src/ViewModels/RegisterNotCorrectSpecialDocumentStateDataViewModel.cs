/*
 * Shows, for the current inspectorate, a list of special-document state rows loaded from the
 * client into DataCollectionHistory, and offers three toolbar commands over it: History, Correct
 * and Refresh. Correct sends a state-correction request for the whole inspectorate and then
 * reloads the full list. History opens a read-only history form for the selected row, but only if
 * that row belongs to the current inspectorate. When the form closes, only that row is fetched
 * again and merged back. SelectedItem turns the current row into a SpecialDocument that carries
 * only its Id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Windows;
using IS.DaldeNia.Core.Data.Domain.SpecialDocument.Views;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.ViewModels.Controls;
using IS.DaldeNia.UI.SpecialDocument.Views;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public class RegisterNotCorrectSpecialDocumentStateDataViewModel : AbstractDataViewModel<Platform.Core.Data.SpecialDocument, DAL.SpecialDocument.SpecialDocumentDAO, ISpecialDocumentStore>
    {
        #region Properties

        /// <summary>
        /// Holds SpecialDocumentStateHistoryView rows rather than SpecialDocument entities; every
        /// reload, row refresh and selection check in this class works on this collection.
        /// </summary>
        public RangeListCollectionView DataCollectionHistory { get; set; }

        #endregion Properties

        public RegisterNotCorrectSpecialDocumentStateDataViewModel(DataFormExecuteType executeType, ISpecialDocumentStore view)
            : base(executeType, view)
        {
            // DataCollection gets an empty list; the rows shown here are loaded into
            // DataCollectionHistory instead.
            DataCollection = new RangeListCollectionView(new List<Platform.Core.Data.SpecialDocument>());
            // Must be assigned before the refresh call below, because RefreshDataCollectionHistory
            // skips loading while this collection is null.
            DataCollectionHistory = new RangeListCollectionView(new List<SpecialDocumentStateHistoryView>());
            RefreshDataCollectionHistory();
        }

        /// <summary>
        /// Ignores the passed item and reloads every row for the current inspectorate.
        /// </summary>
        protected override void RefreshCollection(Platform.Core.Data.SpecialDocument item)
        {
            RefreshDataCollectionHistory();
        }

        /// <summary>
        /// Fetches one row by id, scoped to the current inspectorate, and merges it into the list
        /// in place; a null item does nothing.
        /// </summary>
        protected override void RefreshCollectionById(DomainObject item)
        {
            if (item != null)
            {
                SpecialDocumentStateHistoryView document = this.Client.GetNotCorrectSpecialDocumentById(Platform.DAL.Common.Current.Inspectorate_Id, item.Id);
                CollectionHelper.RefreshItem(DataCollectionHistory, document);
                // Raises a change notice so bindings read the collection again after the in-place
                // update.
                OnPropertyChanged(() => DataCollectionHistory);
            }
        }

        /// <summary>
        /// Returns a new SpecialDocument that holds only the Id of the current row, so callers get
        /// an identity and not loaded entity data; with no current row it returns null.
        /// </summary>
        public override Platform.Core.Data.SpecialDocument SelectedItem
        {
            get
            {
                if (DataCollectionHistory.CurrentItem != null)
                {
                    var item = DataCollectionHistory.CurrentItem as SpecialDocumentStateHistoryView;
                    Platform.Core.Data.SpecialDocument document = new Platform.Core.Data.SpecialDocument() { Id = item.Id};
                    Trace.Assert(item != null, "Объект коллекции имеет неверный тип.");

                    return document;
                }

                return null;
            }
        }

        public void RefreshDataCollectionHistory()
        {
            if (DataCollectionHistory != null)
            {
                // Replaces the list contents with the server's rows for the current inspectorate.
                CollectionHelper.Refresh(DataCollectionHistory, this.Client.GetNotCorrectSpecialDocument(Platform.DAL.Common.Current.Inspectorate_Id), null);
            }
        }

        protected override void CreateToolBar()
        {
            // Clearing first means repeated calls rebuild a single bar instead of adding more
            // bars; commands are added in the order History, Correct, Refresh.
            Bars.Clear();
            BarModel barModel = new BarModel();
            Bars.Add(barModel);
            barModel.Commands.Add(HistoryCommand);
            barModel.Commands.Add(CorrectCommand);
            barModel.Commands.Add(RefreshCommand);
            this.ChangeToolbarVisibility();
            OnToolbarCreated();
        }

        #region Команды

        private MyCommand HistoryCommand
        {
            get
            {
                // Each read builds a new command instance, and this one is always enabled.
                MyCommand command = new MyCommand(new Action(History), true)
                {
                    Caption = "История статусов",
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/history_32.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/history_16.png")
                };

                return command;
            }
        }

        private MyCommand CorrectCommand
        {
            get
            {
                // Enabled only when the user holds the "UP" right.
                MyCommand command = new MyCommand(new Action(Correct), this.UserHasRights("UP"))
                { 
                    Caption = "Исправление статусов",
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/note_new.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons32/note_new.png")
                };

                return command;
            }
        }

        /// <summary>
        /// Corrects states for the whole current inspectorate, not just the selected row, and then
        /// reloads the list; any exception is shown as a warning with the full message, and the
        /// list is then not reloaded.
        /// </summary>
        protected void Correct()
        {
            try
            {
                this.Client.CorrectState(Platform.DAL.Common.Current.Inspectorate_Id);
                RefreshDataCollectionHistory();
            }
            catch (Exception ex)
            {
                _view.ShowMessage("Ошибка при исправление статусов." + ExceptionHelper.GetFullMessage(ex), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void History()
        {
            // There are three outcomes: no current row gives a "not selected" message, a row from
            // another inspectorate gives a refusal, and otherwise the history form opens in View
            // mode for that row's Id.
            if (DataCollectionHistory.CurrentItem != null)
            {
                if (((SpecialDocumentStateHistoryView)DataCollectionHistory.CurrentItem).Inspectorate_Id == Platform.DAL.Common.Current.Inspectorate_Id)
                {
                    try
                    {
                        // Kept in a local so that the close callback refetches the row that was
                        // viewed, even if the selection changes while the form is open.
                        SpecialDocumentStateHistoryView document = (SpecialDocumentStateHistoryView)DataCollectionHistory.CurrentItem;
                        // Запуск просмотра истории
                        _view.SpecialDocumentStateHistory.Execute(DataFormExecuteType.View, a =>
                        {
                            // Runs when the history form closes and refetches only the row that
                            // was viewed, since its status may have changed there.
                            CollectionHelper.RefreshItem(DataCollectionHistory, this.Client.GetNotCorrectSpecialDocumentById(Platform.DAL.Common.Current.Inspectorate_Id, document.Id));
                            OnPropertyChanged(() => DataCollectionHistory);
                        }, document.Id);
                    }
                    catch (NotImplementedException ex)
                    {
                        // Only NotImplementedException from opening the form is turned into an
                        // information message; other exceptions are not caught here.
                        _view.ShowMessage(ex.Message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    _view.ShowMessage("Запрещено просматривать статусы спецпродукции из другой инспекции!",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk); 
                }
            }
            else
            {
                _view.ShowMessage("Не выбрана запись", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        #endregion Команды
    }
}
