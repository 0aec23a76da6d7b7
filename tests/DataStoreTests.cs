using System;
using System.Linq;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using Xunit;

namespace IS.DaldeNia.Tests
{
    public class DataStoreTests
    {
        [Fact]
        public void SavedRowsAreReadBackAndUnsavedChangesAreDropped()
        {
            TestStore.Fresh();
            var uow = new UnitOfWork(false);
            var dao = new SupplierDAO(uow);
            var saved = dao.Create();
            saved.Name = "Завод";
            uow.SaveChanges();
            dao.Create().Name = "Не сохранён";
            saved.Name = "Изменён без сохранения";

            var again = new SupplierDAO(new UnitOfWork()).GetAll();
            Assert.Equal("Завод", again.Single(x => x.Id == saved.Id).Name);
            Assert.True(saved.Id > 1);
            Assert.DoesNotContain(again, x => x.Name == "Не сохранён");
        }

        [Fact]
        public void NavigationPropertiesAndChildCollectionsAreStoredAsIds()
        {
            TestStore.Fresh();
            var uow = new UnitOfWork();
            var inspector = new InspectorDAO(uow).Create();
            inspector.FullName = "Сергеев С.С.";
            inspector.Inspectorate = new InspectorateDAO(uow).GetById(2);
            var waybill = DaoFactory.GetDAO<BaseDAO<RegionReceiptInvoiceWaybill>>(uow).Create();
            waybill.Inspector = inspector;
            var block = new SpecialDocumentBlock { Serie = "АА", StartNumber = 1, EndNumber = 2 };
            waybill.SpecialDocumentBlock.Add(block);
            var blank = new SpecialDocument { Number = 1 };
            blank.SpecialDocumentState.Add(new SpecialDocumentState(DateTime.Now, 1, null, new SpecialDocumentStateTypeDAO(uow).GetById(1), null));
            block.SpecialDocument.Add(blank);
            uow.SaveChanges();

            var read = new UnitOfWork();
            var stored = new InspectorDAO(read).GetById(inspector.Id);
            Assert.Equal(2, stored.Inspectorate_Id);
            Assert.Equal(1, stored.Inspectorate.Code);
            var storedWaybill = new BaseDAO<RegionReceiptInvoiceWaybill>(read).GetById(waybill.Id);
            Assert.Same(stored, storedWaybill.Inspector);
            var storedBlock = storedWaybill.SpecialDocumentBlock.Single(x => x.Serie == "АА");
            Assert.Equal(waybill.Id, storedBlock.ReceiptInvoiceWaybill_Id);
            Assert.Equal(1L, storedBlock.SpecialDocument.Single().CurrentState.SpecialDocumentStateType_Id);
        }

        [Fact]
        public void DeleteAndCommitRemovesTheRowAndAFailingDeleteThrows()
        {
            TestStore.Fresh();
            var dao = new SupplierDAO(new UnitOfWork());
            dao.DeleteAndCommit(new Supplier { Id = 1 });
            Assert.Null(new SupplierDAO(new UnitOfWork()).GetById(1));
            Assert.Throws<InvalidOperationException>(() => dao.DeleteAndCommit(1));

            var local = new SupplierDAO(new UnitOfWork());
            var created = local.Create();
            Assert.True(local.IsLocal(created.Id));
            local.DeleteFromLocal(created);
            Assert.DoesNotContain(created, local.GetAll());
        }

        [Fact]
        public void InspectorAndInspectorateQueriesFilterTheRegionalOffice()
        {
            TestStore.Fresh();
            var uow = new UnitOfWork();
            var inspectorates = new InspectorateDAO(uow);
            var inspectors = new InspectorDAO(uow);
            Assert.Equal(0, inspectorates.GetZeroInspectorate().Code);
            Assert.Null(inspectorates.GetZeroInspectorate(77));
            Assert.Equal(new long[] { 2 }, inspectorates.GetAllWithoutZeroInspectorate().Select(x => x.Id));
            Assert.Empty(inspectorates.GetAllWithoutZeroInspectorate(77));
            Assert.Equal(new long[] { 1 }, inspectors.GetByInspectorateId(2).Select(x => x.Id));
            Assert.Equal(new long[] { 1 }, inspectors.GetByInspectorateCode(1).Select(x => x.Id));
            Assert.Equal(new long[] { 2 }, inspectors.GetRegionInspector().Select(x => x.Id));
            Assert.Equal(new long[] { 1 }, inspectors.GetWithoutRegionInspector().Select(x => x.Id));
            Assert.True(Current.IsMain);
            Assert.Equal((byte)38, Current.RegionCode);
        }

        [Fact]
        public void RightsComeFromTheStore()
        {
            TestStore.Fresh(1);
            Assert.False(Current.IsMain);
            Assert.True(Current.UserHasRights("SurrenderedGrz", "IN"));
            Assert.False(Current.UserHasRights("SurrenderedGrz", "DL"));
            TestStore.Fresh(2);
            Assert.True(Current.UserHasRights("SurrenderedGrz", "DL"));
        }
    }
}
