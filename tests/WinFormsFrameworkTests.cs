/*
 * Drives real WinForms and DevExpress controls: a masked number editor bound to a model, the
 * stealing-record edit form, a generic list form over subtypes in select and view modes, a
 * read-only subtype form, and a toolbar drop-down's keyboard capture. Most tests start from a
 * fresh seed copy. The list-form test stores layout in a per-run temp folder so a second form can
 * read the saved size back.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.DAL.Stealing;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinControls;
using IS.DaldeNia.UI.Common.WinForms;
using IS.DaldeNia.UI.SpecialDocument.WinForms;
using IS.DaldeNia.UI.Stealing.WinForms;
using Xunit;

namespace IS.DaldeNia.Tests
{
    public class WinFormsFrameworkTests
    {
        /// <summary>
        /// Six zeros allow up to six digits: 123456 validates and is written to StartNumber on
        /// validation. 1234567 fails and the model keeps 123456. Widening the mask to seven zeros
        /// lets the pending value validate and reach the model.
        /// </summary>
        [Fact]
        public void NumberEditRefusesNumberOutsideItsMaskAndKeepsItFromTheSource()
        {
            var model = new StealingSpecialDocument { StartNumber = 1 };
            var edit = new SpecialDocumentNumberEdit();
            edit.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            edit.Properties.Mask.EditMask = "000000";
            edit.DataBindings.Add("EditValue", model, "StartNumber", true, DataSourceUpdateMode.OnValidation);
            using (var form = new Form())
            {
                form.Controls.Add(edit);
                form.Show();
                edit.EditValue = 123456;
                Assert.True(edit.DoValidate());
                Assert.Equal(123456, model.StartNumber);
                edit.EditValue = 1234567;
                Assert.False(edit.DoValidate());
                Assert.Equal(123456, model.StartNumber);
                edit.Properties.Mask.EditMask = "0000000";
                Assert.True(edit.DoValidate());
                Assert.Equal(1234567, model.StartNumber);
            }
        }

        /// <summary>
        /// Saving through the button, found anywhere in the control tree, calls back with the
        /// stored record and disposes the form. A second form closed without saving is also
        /// disposed, does not call back and adds nothing, leaving one record.
        /// </summary>
        [Fact]
        public void EditFormSavesThroughItsViewModelAndCallsBackOnlyOnSave()
        {
            TestStore.Fresh();
            var subtype = new SubtypeDAO(new UnitOfWork()).GetById(1);
            StealingSpecialDocument saved = null;
            var form = new StealingSpecialDocumentEditWinForm();
            form.Execute(ExecuteType.Add, new StealingSpecialDocument { Subtype = subtype, Serie = "АБ", StartNumber = 5, EndNumber = 7 }, x => saved = x);
            Assert.True(form.Visible);
            Buttons(form).Single(b => b.Text == "Сохранить").PerformClick();
            Assert.NotNull(saved);
            Assert.True(form.IsDisposed);
            Assert.NotEqual(0, saved.Id);
            var stored = new StealingSpecialDocumentDAO(new UnitOfWork()).GetById(saved.Id);
            Assert.Equal(new object[] { 1L, "АБ", 5, 7 }, new object[] { stored.Subtype_Id, stored.Serie, stored.StartNumber, stored.EndNumber });

            var called = false;
            form = new StealingSpecialDocumentEditWinForm();
            form.Execute(ExecuteType.Add, new StealingSpecialDocument { Subtype = subtype, StartNumber = 8, EndNumber = 9 }, x => called = true);
            form.Close();
            Assert.True(form.IsDisposed);
            Assert.False(called);
            Assert.Single(new StealingSpecialDocumentDAO(new UnitOfWork()).GetAll());
        }

        /// <summary>
        /// Select mode shows exactly Выбрать, Просмотр and Обновить among the visible labelled
        /// toolbar items. The current item and the focused grid row follow each other both ways.
        /// Clicking the first item after a resize picks focused row 1 and closes the form; a new
        /// form in view mode opens at 640x480 from the stored layout.
        /// </summary>
        [Fact]
        public void DataFormFollowsCurrentItemBuildsToolbarPicksInSelectModeAndKeepsLayout()
        {
            TestStore.Fresh();
            // A unique folder, so no layout from another run decides the size.
            FormLayoutStore.Folder = Path.Combine(Path.GetTempPath(), "DaldeNia_layout_" + Guid.NewGuid().ToString("N"));
            Subtype picked = null;
            var form = new SubtypeListForm();
            form.Execute(DataFormExecuteType.Select, x => picked = x);
            var collection = form.ViewModel.DataCollection;
            var grid = form.Controls.OfType<DataGridControl>().Single();
            var view = (DevExpress.XtraGrid.Views.Grid.GridView)grid.MainView;
            var shown = form.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Where(i => i.Available && i.Text != "");
            Assert.Equal(new[] { "Выбрать", "Просмотр", "Обновить" }, shown.Select(i => i.Text));

            var third = collection.SourceCollection.Cast<Subtype>().ElementAt(2);
            collection.MoveCurrentTo(third);
            Assert.Same(third, view.GetRow(view.FocusedRowHandle));
            view.FocusedRowHandle = 1;
            Assert.Same(view.GetRow(1), collection.CurrentItem);

            form.Size = new System.Drawing.Size(640, 480);
            form.Controls.OfType<ToolStrip>().Single().Items[0].PerformClick();
            Assert.True(form.IsDisposed);
            Assert.Same(view.GetRow(1), picked);

            form = new SubtypeListForm();
            form.Execute(DataFormExecuteType.View);
            Assert.Equal(new System.Drawing.Size(640, 480), form.Size);
            form.Close();
        }

        /// <summary>
        /// Opened in show mode with the last argument true, the form's table must hold five
        /// non-label fields. Each DevExpress editor must be read-only and each other control
        /// disabled; the control's type name is the failure message.
        /// </summary>
        [Fact]
        public void ViewFormLeavesNoFieldEditable()
        {
            TestStore.Fresh();
            var form = new SubtypeEditWinForm();
            form.Execute(ExecuteType.Show, new SubtypeDAO(new UnitOfWork()).GetById(1), null, true);
            var fields = form.Controls.OfType<TableLayoutPanel>().Single().Controls.Cast<Control>().Where(c => !(c is Label)).ToList();
            Assert.Equal(5, fields.Count);
            Assert.All(fields, c => Assert.False(c is DevExpress.XtraEditors.BaseEdit edit ? !edit.ReadOnly : c.Enabled, c.GetType().Name));
            form.Close();
        }

        [Fact]
        public void ListClosedAfterEscInItsDropDownLeavesNoKeyboardCaptureBehind()
        {
            TestStore.Fresh();
            var form = new SpecialProductionRequestDataWinForm();
            form.Execute(DataFormExecuteType.Edit);
            var toolBar = form.Controls.OfType<ToolStrip>().Single();
            var status = toolBar.Items.OfType<ToolStripDropDownButton>().First();
            status.ShowDropDown();
            // 0x100 is the Win32 WM_KEYDOWN message, here carrying Escape, pre-processed by the
            // drop-down as if typed. Afterwards the tool strip still holds the keyboard capture,
            // and closing the form must release it.
            var esc = Message.Create(status.DropDown.Handle, 0x100, (IntPtr)Keys.Escape, IntPtr.Zero);
            status.DropDown.PreProcessMessage(ref esc);
            // Mono's message loop sends each key and click to the Handle of the tool strip holding the keyboard.
            var capture = typeof(Application).GetProperty("KeyboardCapture", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Same(toolBar, capture.GetValue(null));
            form.Close();
            Assert.Null(capture.GetValue(null));
        }

        /// <summary>
        /// Depth-first walk returning every Button nested at any depth, each before its own
        /// children.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Button> Buttons(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(c => (c is Button b ? new[] { b } : new Button[0]).Concat(Buttons(c)));
        }

        private class SubtypeListViewModel : AbstractDataViewModel<Subtype, SubtypeDAO, IDataView<Subtype>>
        {
            public SubtypeListViewModel(DataFormExecuteType executeType, IDataView<Subtype> view)
                : base(executeType, view)
            {
            }
        }

        /// <summary>
        /// Minimal list form over subtypes; it creates its view model with the requested mode and
        /// passes itself as the view.
        /// </summary>
        private class SubtypeListForm : AbstractDataWinForm<Subtype>
        {
            public SubtypeListViewModel ViewModel => (SubtypeListViewModel)DataViewModel;

            protected override object CreateDataViewModel(DataFormExecuteType executeType, object[] properties)
            {
                return new SubtypeListViewModel(executeType, this);
            }
        }
    }
}
