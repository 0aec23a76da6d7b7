/*
 * Drives the view-model layer with no real window. FakeView stands in for edit and list forms,
 * collecting messages and handing Execute calls to a delegate the test supplies. One test runs the
 * edit view model through a refused save, a successful save and a cancel. Another runs a list view
 * model's Add through a simulated edit form, and a third checks CollectionHelper updating a
 * RangeCollectionView's list in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.DAL.Stealing;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Stealing.ViewModels;
using Xunit;

namespace IS.DaldeNia.Tests
{
    public class ViewModelFrameworkTests
    {
        /// <summary>
        /// Start 7 and end 3 fails validation: no finish event, one message. With end 9 the save
        /// raises the event with the model, assigns an id and stores end and subtype. A second view
        /// model built with no record gets a new one; cancelling raises the event with null, and
        /// saving its context afterwards must not store series ВГ.
        /// </summary>
        [Fact]
        public void EditBaseSavesOnlyValidRecordsAndCancelDropsTheNewOne()
        {
            TestStore.Fresh();
            var view = new FakeView();
            StealingSpecialDocument finished = null;
            var finishedCount = 0;
            var vm = new StealingSpecialDocumentEditViewModel(ExecuteType.Add,
                new StealingSpecialDocument { IsLost = true, Serie = "АБ", StartNumber = 7, EndNumber = 3 }, view);
            vm.ExecutionFinished += x => { finished = x; finishedCount++; };
            // Loaded through vm._context, the context the save will use.
            vm.Model.Subtype = new SubtypeDAO(vm._context).GetAll().First();

            vm.SaveCommand.Execute(null);
            Assert.Equal(0, finishedCount);
            Assert.Single(view.Messages);

            vm.Model.EndNumber = 9;
            vm.SaveCommand.Execute(null);
            Assert.Same(vm.Model, finished);
            Assert.True(finished.Id > 0);
            var stored = new StealingSpecialDocumentDAO(new UnitOfWork()).GetById(finished.Id);
            Assert.Equal(9, stored.EndNumber);
            Assert.Equal(vm.Model.Subtype.Id, stored.Subtype_Id);

            var cancelled = new StealingSpecialDocumentEditViewModel(ExecuteType.Add, null, view);
            cancelled.Model.Serie = "ВГ";
            cancelled.ExecutionFinished += x => { finished = x; finishedCount++; };
            cancelled.CancelCommand.Execute(null);
            cancelled._context.SaveChanges();
            Assert.Null(finished);
            Assert.Equal(2, finishedCount);
            Assert.DoesNotContain(new StealingSpecialDocumentDAO(new UnitOfWork()).GetAll(), x => x.Serie == "ВГ");
        }

        /// <summary>
        /// The fake edit form saves a supplier in its own unit of work and calls back with it. Add
        /// must then show one more row and make the saved supplier current, with Rows still the
        /// same list as the collection's source.
        /// </summary>
        [Fact]
        public void DataBaseListsRowsWithoutWpfAndAddReselectsTheSavedRow()
        {
            TestStore.Fresh();
            var view = new FakeView();
            var vm = new SupplierListViewModel(view);
            var before = vm.Rows.Count;
            view.OnExecute = (type, item, callback) =>
            {
                Assert.Equal(ExecuteType.Add, type);
                var edit = new UnitOfWork();
                var supplier = new SupplierDAO(edit).Create();
                supplier.Name = "Новый поставщик";
                edit.SaveChanges();
                callback(supplier);
            };

            vm.Add();

            Assert.Equal(before + 1, vm.Rows.Count);
            Assert.Equal("Новый поставщик", ((Supplier)vm.DataCollection.CurrentItem).Name);
            Assert.Same(vm.Rows, vm.DataCollection.SourceCollection);
        }

        /// <summary>
        /// Rows 1 and 2, with row 2 current. Refresh rewrites the given list to 3, 2 and keeps Id 2
        /// current, now as the new object named Новый. RefreshItem swaps the Id-3 entry in place
        /// and leaves Id 2 current.
        /// </summary>
        [Fact]
        public void CollectionHelperEditsTheGivenListAndKeepsTheCurrentRowById()
        {
            var list = new List<Supplier> { new Supplier { Id = 1 }, new Supplier { Id = 2 } };
            var view = new RangeCollectionView(list);
            view.MoveCurrentToPosition(1);

            CollectionHelper.Refresh(view, new[] { new Supplier { Id = 3 }, new Supplier { Id = 2, Name = "Новый" } });
            Assert.Equal(new long[] { 3, 2 }, list.Select(x => x.Id));
            Assert.Equal("Новый", ((Supplier)view.CurrentItem).Name);

            CollectionHelper.RefreshItem(view, new Supplier { Id = 3, Name = "Заменён" });
            Assert.Equal("Заменён", list[0].Name);
            Assert.Equal(2, ((Supplier)view.CurrentItem).Id);
        }

        private class SupplierListViewModel : AbstractDataViewModel<Supplier, SupplierDAO, IDataView<Supplier>>
        {
            public SupplierListViewModel(IDataView<Supplier> view)
                : base(DataFormExecuteType.None, view)
            {
            }

            /// <summary>
            /// Casts the collection's source; throws if the source is not a List&lt;Supplier&gt;.
            /// </summary>
            public List<Supplier> Rows => (List<Supplier>)DataCollection.SourceCollection;

            /// <summary>
            /// Makes the base Add callable from the test.
            /// </summary>
            public new void Add() => base.Add();
        }

        /// <summary>
        /// Records every message, treats cursor and loading calls as no-ops and answers message
        /// boxes with OK. Execute forwards to OnExecute, which must be set before anything opens an
        /// edit form.
        /// </summary>
        private class FakeView : IEditView, IDataView<Supplier>, IExecutableForm<Supplier>
        {
            public readonly List<string> Messages = new List<string>();
            public Action<ExecuteType, Supplier, Action<Supplier>> OnExecute;

            public IExecutableForm<Supplier> EditForm => this;

            public void Execute(ExecuteType executeType, Supplier item, Action<Supplier> callback = null, params object[] properties) => OnExecute(executeType, item, callback);

            public void ShowMessage(string message) => Messages.Add(message);

            public void ShowMessage(string message, string caption) => Messages.Add(message);

            public DialogResult ShowMessage(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
            {
                Messages.Add(message);
                return DialogResult.OK;
            }

            public void SetWaitCursor() { }

            public void SetDefaultCursor() { }

            public void VisibleLoadForm(bool visible) { }

            public void SetLoadText(string text) { }
        }
    }
}
