/*
 * Lists subtypes and routes the edit, show and delete actions by the selected row's special
 * document type. Edit and show open the edit form on a new Subtype carrying only the selected Id.
 * They pass true as the last argument for Checkup, Grz and Certificate rows and false for all
 * others. Delete is allowed only for Checkup and Grz. Each finished form reloads the client and
 * then refreshes the collection around the returned item, and the toolbar built here offers edit,
 * delete, show and refresh.
 */
using System;
using System.Windows;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Consts;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.ViewModels.Controls;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public class SubtypeDataViewModel : AbstractDataViewModel<Subtype, SubtypeDAO, IDataView<Subtype>>
    {
        public SubtypeDataViewModel(Platform.Core.Data.Enum.DataFormExecuteType executeType, IDataView<Subtype> view)
            : base(executeType, view)
        {
        }

        protected override void Add()
        {
            // Add passes no item and the shared EditFormProperties, and the callback reloads the
            // client before refreshing the collection by the returned item.
            _view.EditForm.Execute(Platform.Core.Data.Enum.ExecuteType.Add, null, item =>
            {
                Client.Load();
                RefreshCollectionById(item);
            }, EditFormProperties);
        }

        protected override void Edit()
        {
            // Certificate is included here but not in Delete, so a certificate subtype opens with
            // true yet cannot be deleted.
            if (this.SelectedItem != null && (this.SelectedItem.SpecialDocumentType_Id == PlatformSpecialDocumentTypeConsts.Checkup ||
                                              this.SelectedItem.SpecialDocumentType_Id == PlatformSpecialDocumentTypeConsts.Grz ||
                                              this.SelectedItem.SpecialDocumentType_Id == PlatformSpecialDocumentTypeConsts.Certificate))
            {
                _view.EditForm.Execute(Platform.Core.Data.Enum.ExecuteType.Edit, new Subtype() { Id = this.SelectedItem.Id }, item =>
                {
                    Client.Load();
                    RefreshCollectionById(item);
                }, true);
            }
            else
            {
                // Any type outside the three constants gets false; the flag is the only difference
                // between the two branches.
                _view.EditForm.Execute(Platform.Core.Data.Enum.ExecuteType.Edit, new Subtype() { Id = this.SelectedItem.Id }, item =>
                {
                    Client.Load();
                    RefreshCollectionById(item);
                }, false);
            }
        }

        protected override void Delete()
        {
            // Only Checkup and Grz rows are deletable, and every other type, Certificate included,
            // gets the informational message below.
            if (this.SelectedItem != null && (this.SelectedItem.SpecialDocumentType_Id == PlatformSpecialDocumentTypeConsts.Checkup ||
                                              this.SelectedItem.SpecialDocumentType_Id == PlatformSpecialDocumentTypeConsts.Grz))
            {
                try
                {
                    // DeleteAndCommit writes at once. If it throws, the reload and refresh are
                    // skipped and the exception message is shown as a warning.
                    Client.DeleteAndCommit(this.SelectedItem);
                    Client.Load();
                    RefreshCollection();
                }
                catch (Exception ex)
                {
                    _view.ShowMessage(ex.Message, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                _view.ShowMessage("Разрешено удаление записей только по талонам техосмотра и гос. рег. знакам.", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        protected override void Show()
        {
            if (this.SelectedItem != null && (this.SelectedItem.SpecialDocumentType_Id == PlatformSpecialDocumentTypeConsts.Checkup ||
                                              this.SelectedItem.SpecialDocumentType_Id == PlatformSpecialDocumentTypeConsts.Grz ||
                                              this.SelectedItem.SpecialDocumentType_Id == PlatformSpecialDocumentTypeConsts.Certificate))
            {
                // Show mirrors Edit, with the same type test, the same Id-only Subtype and the
                // same flag, but it runs the form in Show mode.
                _view.EditForm.Execute(Platform.Core.Data.Enum.ExecuteType.Show, new Subtype() { Id = this.SelectedItem.Id }, item =>
                {
                    Client.Load();
                    RefreshCollectionById(item);
                }, true);
            }
            else
            {
                _view.EditForm.Execute(Platform.Core.Data.Enum.ExecuteType.Show, new Subtype() { Id = this.SelectedItem.Id }, item =>
                {
                    Client.Load();
                    RefreshCollectionById(item);
                }, false);
            }
        }

        protected override void CreateToolBar()
        {
            // Existing bars are discarded first, so repeated calls do not stack extra bars.
            Bars.Clear();

            var bar = new BarModel();
            Bars.Add(bar);

            // No Add command is placed on this bar, so the Add override above is not reachable
            // from it.
            bar.Commands.Add(this.EditCommand);
            bar.Commands.Add(this.DeleteCommand);
            bar.Commands.Add(this.ShowCommand);
            bar.Commands.Add(this.RefreshCommand);

            // Visibility is adjusted only after all four commands are in place, and then
            // OnToolbarCreated is raised for the finished toolbar.
            ChangeToolbarVisibility();
            OnToolbarCreated();
        }
    }
}
