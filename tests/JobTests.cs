/*
 * Exercises module jobs against a fresh data store. Each test builds records through DAOs on one
 * UnitOfWork and saves them, then runs a UI helper or view model. It reads the outcome back
 * through a new UnitOfWork, so only what reached the store is checked. Modal message boxes are
 * really shown and then closed by TextOfDismissedBox, which captures their text. Edit view models
 * talk to FakeEditView, which records messages instead of showing them. Tests that use static
 * state in ClientOptionManager or Export1CHelper assign it before the calls under test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.DAL.Stealing;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Consts;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.SpecialDocument.Helpers;
using IS.DaldeNia.UI.SpecialDocument.Infrastructure.NoUsmtReleFolder;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;
using IS.DaldeNia.UI.SpecialDocument.ViewModels.SpecialProductionRequestModels;
using Xunit;

namespace IS.DaldeNia.Tests
{
    /// <summary>
    /// Работы модуля, идущие под Mono, через его собственный код на данных, записанных через DAO во временный файл.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Expected message text is built with the platform line break, so the comparisons hold on
        /// any system.
        /// </summary>
        private static readonly string NL = Environment.NewLine;

        [Fact]
        public void NoUsmtReleFlipsTheOneSelectedBlankAndWithoutSelectionOnlyTellsSo()
        {
            // The store path is kept so the file's last write time can later show that the
            // empty-selection run saved nothing.
            var path = TestStore.Fresh();
            var uow = new UnitOfWork();
            var waybill = new RegionReceiptInvoiceWaybillDAO(uow).Create();
            var block = new SpecialDocumentBlockDAO(uow).Create();
            block.Serie = "АБ";
            // Subtype 1 and inspector 2 are looked up from the seeded store rather than created
            // here.
            block.Subtype = new SubtypeDAO(uow).GetById(1);
            waybill.SpecialDocumentBlock.Add(block);
            // Two blanks, numbered 1 and 2, each get a single state of type 1 dated inside the
            // query window used below, so the view returns exactly two rows.
            for (var n = 1; n <= 2; n++)
            {
                var blank = new SpecialDocumentDAO(uow).Create();
                blank.Number = n;
                var state = new SpecialDocumentStateDAO(uow).Create();
                state.ChangeDate = new DateTime(2024, 1, 10);
                state.SpecialDocumentStateType_Id = 1;
                state.Inspector = new InspectorDAO(uow).GetById(2);
                blank.SpecialDocumentState.Add(state);
                block.SpecialDocument.Add(blank);
            }
            uow.SaveChanges();
            // The view is read through its own UnitOfWork, separate from the writer. The same DAO
            // is reused after the job to check that it sees rows written through another context.
            var store = new SpecialDocumentDAO(new UnitOfWork());
            var rows = store.GetSpecialDocumentView(new DateTime(2024, 1, 1), new DateTime(2024, 2, 1), Current.Inspectorate_Id);
            Assert.Equal(2, rows.Count);
            rows[0].Pick = true;

            // Only the first row is passed, with Pick set. After the job its Pick is cleared,
            // blank 1 has NoUsmt true and blank 2 keeps false.
            new NoUsmtRele(new List<SpecialDocumentView> { rows[0] }).AskAndChangeNoUsmtStatus();

            Assert.False(rows[0].Pick);
            // Ordering by Number lines the expected array up with blanks 1 and 2.
            var stored = new SpecialDocumentDAO(new UnitOfWork()).GetByBlock(block.Id);
            Assert.Equal(new[] { true, false }, stored.OrderBy(x => x.Number).Select(x => x.NoUsmt));
            // The store form's own context reloads its rows after another form wrote the data file.
            Assert.True(store.GetSpecialDocumentViewRegion(new DateTime(2024, 1, 1), new DateTime(2024, 2, 1), rows[0].Id).NoUsmt);

            var written = File.GetLastWriteTimeUtc(path);
            // With an empty list the job only reports the zero count in a message box. The
            // unchanged write time checked next shows that nothing was saved.
            var message = TextOfDismissedBox(() => new NoUsmtRele(new List<SpecialDocumentView>()).AskAndChangeNoUsmtStatus());
            Assert.Equal("Выбрано 0 бланков." + NL + "Выберите хотябы один бланк.", message);
            Assert.Equal(written, File.GetLastWriteTimeUtc(path));
        }

        [Fact]
        public void DeletionWarningsListWrittenOffPlatesAndStolenRanges()
        {
            TestStore.Fresh();
            var uow = new UnitOfWork();
            // Act 4 with one plate attached feeds the written-off warning, and the stolen range 3
            // to 5 below feeds the stolen warning.
            var act = new SurrenderedGrzWriteOffActDAO(uow).Create();
            act.Number = 4;
            act.WriteOffDate = new DateTime(2024, 2, 25);
            var grz = new SurrenderedGrzDAO(uow).Create();
            grz.Serie = "АВ";
            grz.Number = 12;
            grz.Subtype_Id = 2;
            grz.WriteOffAct = act;
            var stolen = new StealingSpecialDocumentDAO(uow).Create();
            stolen.Serie = "АА";
            stolen.StartNumber = 3;
            stolen.EndNumber = 5;
            stolen.Subtype_Id = ModelFormat.TaxiSubtypeId;
            uow.SaveChanges();
            var read = new UnitOfWork();

            // Plate number 12 prints as six digits, 000012. The act date uses the current
            // culture's short date, so the expected text is built from the same value.
            Assert.Equal("При удалении операции " + NL + "Бланк СП АВ 000012 не был удалён из реестра сданных Бланков СП, поскольку уже был списан по акту № 4 от "
                         + act.WriteOffDate.Value.ToShortDateString() + NL,
                StockedSpecialDocumentsHelper.GetWrittenOffProductionMessage(new SurrenderedGrzDAO(read).GetByWriteOffAct(act.Id)));
            // Stolen range bounds print as seven digits after the series, so 3 becomes 0000003 and
            // 5 becomes 0000005, joined by a hyphen.
            Assert.Equal("При удалении операции бланки СП" + NL + "АА 0000003-0000005" + NL + "Будут удалены из реестра похищенной и испорченной спецпродукции",
                StockedSpecialDocumentsHelper.GetStolenProductionMessage(new StealingSpecialDocumentDAO(read).GetAll()));
            // Empty input lists give empty strings rather than a bare header, so a caller can tell
            // there is nothing to warn about.
            Assert.Equal("", StockedSpecialDocumentsHelper.GetWrittenOffProductionMessage(new List<SurrenderedGrz>()));
            Assert.Equal("", StockedSpecialDocumentsHelper.GetStolenProductionMessage(new List<StealingSpecialDocument>()));
        }

        [Fact]
        public void Export1CWritesTheSupplierObjectWithItsNumberAndEmptyProperties()
        {
            TestStore.Fresh();
            var supplier = new SupplierDAO(new UnitOfWork()).GetById(1);
            var doc = new XmlDocument();
            var root = (XmlElement)doc.AppendChild(doc.CreateElement("ФайлОбмена"));
            // SupplierNPP and NPP are static and shared by every export. They are reset here so
            // numbering starts at 5 regardless of earlier tests.
            Export1CHelper.SupplierNPP = new Dictionary<long, int>();
            Export1CHelper.NPP = 5;

            // AddSupplier takes the current NPP, 5, for the object, records supplier 1 as 5 in
            // SupplierNPP and leaves NPP at 6. The AddProperty call after it does not change NPP.
            Export1CHelper.AddSupplier(doc, root, supplier);
            Export1CHelper.AddProperty(doc, root, "Комментарий", "Строка", "");

            Assert.Equal(6, Export1CHelper.NPP);
            Assert.Equal(5, Export1CHelper.SupplierNPP[1]);
            var obj = root.SelectSingleNode("Объект[@Нпп='5' and @Тип='СправочникСсылка.Контрагенты' and @ИмяПравила='Контрагенты']");
            Assert.NotNull(obj);
            // The reference block carries three values in order: code, name and a false flag.
            Assert.Equal(new[] { "001", "АО «Гознак»", "false" },
                obj.SelectNodes("Ссылка[@Нпп='5']/Свойство/Значение").Cast<XmlNode>().Select(x => x.InnerText));
            Assert.Equal("Наименование", obj.SelectSingleNode("Ссылка/Свойство[2]").Attributes["Имя"].Value);
            // Five body properties are written as empty markers with no value element.
            Assert.Equal(5, obj.SelectNodes("Свойство[Пусто and not(Значение)]").Count);
            Assert.Equal("false", obj.SelectSingleNode("Свойство[@Имя='ПометкаУдаления' and @Тип='Булево']/Значение").InnerText);
            Assert.Equal("", root.SelectSingleNode("Свойство[@Имя='Комментарий']/Значение").InnerText);
            // A second AddSupplier for a supplier already recorded in SupplierNPP throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => Export1CHelper.AddSupplier(doc, root, supplier));
        }

        [Fact]
        public void SubtypeAndSupplierEditScreensSaveThroughTheirViewModels()
        {
            TestStore.Fresh();
            var view = new FakeEditView();
            // In Add mode with no model, the type list offers Grz and Checkup, in that order.
            var subtype = new SubtypeEditViewModel(ExecuteType.Add, null, view, true);
            Assert.Equal(new[] { PlatformSpecialDocumentTypeConsts.Grz, PlatformSpecialDocumentTypeConsts.Checkup }, subtype.ListSpecialDocumentType.Select(x => x.Id));
            // The chosen type goes through SelectedArticleViolations. The save stores its id as
            // SpecialDocumentType_Id, as the read-back below confirms.
            subtype.SelectedArticleViolations = subtype.ListSpecialDocumentType[0];
            subtype.Model.Name = "ГРЗ тип 3";
            subtype.SaveCommand.Execute(null);

            // Edit mode gets a stub that carries only Id 1. The view model loads the stored
            // supplier, so Code is the stored 001.
            var supplier = new SupplierEditViewModel(ExecuteType.Edit, new Supplier { Id = 1 }, view);
            Assert.Equal("001", supplier.Model.Code);
            supplier.Model.Name = "ФГУП «Гознак»";
            supplier.SaveCommand.Execute(null);

            // No recorded messages means neither save stopped on a validation message.
            Assert.Empty(view.Messages);
            var read = new UnitOfWork();
            Assert.Equal(PlatformSpecialDocumentTypeConsts.Grz, new SubtypeDAO(read).GetAll().Single(x => x.Name == "ГРЗ тип 3").SpecialDocumentType_Id);
            Assert.Equal("ФГУП «Гознак»", new SupplierDAO(read).GetAll().Single().Name);
        }

        [Fact]
        public void RequestStatusChangeRefusesAStatusTheRulesForbidAndSavesAnAllowedOne()
        {
            TestStore.Fresh();
            var uow = new UnitOfWork();
            var request = new SpecialProductionRequestDAO(uow).Create();
            request.Number = 1;
            request.Date = DateTime.Today;
            request.Inspector_Id = 1;
            var accepted = new SpecialProductionRequestStatusDAO(uow).Create();
            // The existing status is set an hour back, so a status added later is the latest.
            accepted.ChangeDate = DateTime.Now.AddHours(-1);
            accepted.SpecialProductionRequestStatusType_Id = SpecialProductionRequestStatusType.Принято;
            request.SpecialProductionRequestStatus.Add(accepted);
            uow.SaveChanges();
            var view = new FakeEditView();
            SpecialProductionRequestStatus finished = null;
            // Add mode gets the request's id and no existing status object. ExecutionFinished
            // hands back the saved status.
            var vm = new SpecialProductionRequestStatusChangeViewModel(ExecuteType.Add, request.Id, null, view);
            vm.ExecutionFinished += x => finished = x;

            // Выполнено is refused: the rule text is shown, ExecutionFinished is not raised, and
            // the request still has only its first status.
            vm.Model.SpecialProductionRequestStatusType_Id = SpecialProductionRequestStatusType.Выполнено;
            vm.SaveCommand.Execute(null);
            Assert.Equal(new[] { "Статус «Выполнено» заявка получает при создании накладной по ней" }, view.Messages);
            Assert.Null(finished);
            Assert.Single(new SpecialProductionRequestDAO(new UnitOfWork()).GetById(request.Id).SpecialProductionRequestStatus);

            // The same view model is reused. Утверждено is allowed, the event passes vm.Model
            // itself, and the stored status carries the signed-in Current.Inspector_Id.
            vm.Model.SpecialProductionRequestStatusType_Id = SpecialProductionRequestStatusType.Утверждено;
            vm.SaveCommand.Execute(null);
            Assert.Same(vm.Model, finished);
            var last = new SpecialProductionRequestDAO(new UnitOfWork()).GetById(request.Id).LastStatus;
            Assert.Equal(new object[] { SpecialProductionRequestStatusType.Утверждено, Current.Inspector_Id }, new object[] { last.SpecialProductionRequestStatusType_Id, last.Inspector_Id });
        }

        [Fact]
        public void SignatoriesAreKeptInTheClientOptionsBeyondTheDialogAndNoActIsStored()
        {
            TestStore.Fresh();
            // A unique temp file per run keeps the options written here apart from other runs.
            var options = Path.Combine(Path.GetTempPath(), "DaldeNia_options_" + Guid.NewGuid().ToString("N") + ".xml");
            ClientOptionManager.FilePath = options;
            // The caller arguments are an inspector and the Получатель role, passed unchanged to
            // both view models.
            var callerArguments = new object[] { new InspectorDAO(new UnitOfWork()).GetById(1), PersonListFormType.Получатель };
            var vm = new WriteOffActPersonEditViewModel(ExecuteType.Add, null, new FakeEditView(), callerArguments);
            vm.ReceivedName = "Петров П.П.";
            vm.ComissionEstablishmentDate = new DateTime(2024, 3, 1);
            // This option is set outside the view model to check that it survives the view model's
            // option writes.
            ClientOptionManager.GroupByPriceForReport = true;
            // Cancel is used, yet the typed name and date are still kept for the next dialog.
            // Saving the view model's context afterwards adds no act.
            vm.CancelCommand.Execute(null);
            vm._context.SaveChanges();

            // The same path is assigned again before the second view model reads its starting
            // values.
            ClientOptionManager.FilePath = options;
            var next = new WriteOffActPersonEditViewModel(ExecuteType.Add, null, new FakeEditView(), callerArguments);
            // Name and commission date come back, but Title does not.
            Assert.Equal(new object[] { "Петров П.П.", new DateTime(2024, 3, 1), null }, new object[] { next.ReceivedName, next.ComissionEstablishmentDate, next.Title });
            Assert.Equal(new DateTime(2024, 3, 1), ClientOptionManager.ComissionEstablismentOrderDate);
            Assert.True(ClientOptionManager.GroupByPriceForReport);
            Assert.Empty(new WriteOffActDAO(new UnitOfWork()).GetAll());
        }

        /// <summary>
        /// MdiManager.ShowMessage(string) открывает модальное окно (под Mono — MessageBoxForm); таймер закрывает его и читает текст.
        /// </summary>
        private static string TextOfDismissedBox(Action action)
        {
            string text = null;
            // A WinForms Timer ticks on the UI thread. The modal box pumps messages while action
            // is blocked inside it, so the tick can find and close it.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // The last open modal form is taken as the box. Until one appears, the tick
                    // does nothing and the timer keeps running.
                    var box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                    if (box != null)
                    {
                        timer.Stop();
                        // The timer is stopped before reading, so only one box is handled. The
                        // text comes from the private msgbox_text field by reflection, and an
                        // empty string stands in when that field is absent.
                        text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(box) ?? "";
                        box.Close();
                    }
                };
                timer.Start();
                // action runs synchronously, and the using block disposes the timer once it
                // returns.
                action();
            }
            // Null means no modal form was seen before action returned.
            return text;
        }

        /// <summary>
        /// Stands in for an edit screen. Every message text is recorded with captions dropped,
        /// button prompts answer OK, and cursor and loading calls do nothing.
        /// </summary>
        private class FakeEditView : IEditView
        {
            public readonly List<string> Messages = new List<string>();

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
