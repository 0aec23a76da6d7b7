/*
 * Tests the data access layer over a freshly reset store: what SaveChanges writes and a new
 * UnitOfWork reads back, deletion and its refusals, inspector and inspectorate lookups, rights
 * read from the store, and collection membership. Each test starts with TestStore.Fresh, so the
 * seed rows and their ids are known.
 */
using System;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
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
            // The second supplier and the renamed first one are never saved, so a new unit of work
            // must not see either change.
            dao.Create().Name = "Не сохранён";
            saved.Name = "Изменён без сохранения";

            var again = new SupplierDAO(new UnitOfWork()).GetAll();
            Assert.Equal("Завод", again.Single(x => x.Id == saved.Id).Name);
            // Seed supplier 1 already exists, so a newly created row gets a higher id.
            Assert.True(saved.Id > 1);
            Assert.DoesNotContain(again, x => x.Name == "Не сохранён");
        }

        [Fact]
        public void DeleteAndCommitRemovesTheRowAndAFailingDeleteThrows()
        {
            TestStore.Fresh();
            var dao = new SupplierDAO(new UnitOfWork());
            // An entity that carries only Id 1 is enough to delete the stored row.
            dao.DeleteAndCommit(new Supplier { Id = 1 });
            Assert.Null(new SupplierDAO(new UnitOfWork()).GetById(1));
            // Deleting a row that is already gone throws instead of doing nothing.
            Assert.Throws<InvalidOperationException>(() => dao.DeleteAndCommit(1));
            // A created but unsaved row counts as local.
            Assert.True(dao.IsLocal(dao.Create().Id));
        }

        [Fact]
        public void InspectorAndInspectorateQueriesFilterTheRegionalOffice()
        {
            TestStore.Fresh();
            var uow = new UnitOfWork();
            var inspectorates = new InspectorateDAO(uow);
            var inspectors = new InspectorDAO(uow);
            // Code 77 matches no seeded inspectorate, so both calls for it come back empty.
            Assert.Null(inspectorates.GetZeroInspectorate(77));
            Assert.Equal(new long[] { 2 }, inspectorates.GetAllWithoutZeroInspectorate().Select(x => x.Id));
            Assert.Empty(inspectorates.GetAllWithoutZeroInspectorate(77));
            Assert.Equal(new long[] { 1 }, inspectors.GetByInspectorateId(2).Select(x => x.Id));
            Assert.Equal(new long[] { 1 }, inspectors.GetByInspectorateCode(1).Select(x => x.Id));
            Assert.Equal(new long[] { 2 }, inspectors.GetRegionInspector().Select(x => x.Id));
            Assert.Equal(new long[] { 1 }, inspectors.GetWithoutRegionInspector().Select(x => x.Id));
        }

        [Fact]
        public void RightsComeFromTheStore()
        {
            // After Fresh(1) the current user has insert but not delete rights. After Fresh(2) the
            // user is main and may delete.
            TestStore.Fresh(1);
            Assert.False(Current.IsMain);
            Assert.True(Current.UserHasRights("SurrenderedGrz", "IN"));
            Assert.False(Current.UserHasRights("Subtype", "DL"));
            TestStore.Fresh(2);
            Assert.True(Current.IsMain);
            Assert.True(Current.UserHasRights("SurrenderedGrz", "DL"));
        }

        [Fact]
        public void ARowStillReferencedIsNotDeletedUntilTheReferencingRowsGo()
        {
            TestStore.Fresh();
            var uow = new UnitOfWork(false);
            var waybill = new RegionReceiptInvoiceWaybillDAO(uow).Create();
            waybill.Supplier = new SupplierDAO(uow).GetById(1);
            uow.SaveChanges();
            var suppliers = new SupplierDAO(new UnitOfWork());

            // The refusal names the table whose rows still point at the supplier.
            var refused = Assert.Throws<InvalidOperationException>(() => suppliers.DeleteAndCommit(suppliers.GetById(1)));
            Assert.Contains("RegionReceiptInvoiceWaybill", refused.Message);
            Assert.Single(suppliers.GetAll());
            // The failed delete leaves the supplier both in the same DAO and in the store.
            Assert.Single(new SupplierDAO(new UnitOfWork()).GetAll());

            new RegionReceiptInvoiceWaybillDAO(new UnitOfWork(false)).DeleteAndCommit(waybill);
            // Once the referencing waybill is deleted, the supplier can go.
            suppliers.DeleteAndCommit(suppliers.GetById(1));
            Assert.Empty(new SupplierDAO(new UnitOfWork()).GetAll());
        }

        [Fact]
        public void ARowAddedAgainToTheCollectionThatHoldsItIsHeldOnce()
        {
            TestStore.Fresh();
            var uow = new UnitOfWork(false);
            new WriteOffActDAO(uow).Create().WriteOffItem.Add(new WriteOffItem { StartNumber = 1, EndNumber = 2 });
            uow.SaveChanges();

            var act = new WriteOffActDAO(new UnitOfWork()).GetAll().Single();
            // Adding an item the collection already holds does not make a second entry.
            act.WriteOffItem.Add(act.WriteOffItem.Single());
            Assert.Single(act.WriteOffItem);
        }
    }
}
