using System;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using Xunit;

namespace IS.DaldeNia.Tests
{
    public class ModelTests
    {
        private static SpecialDocumentState State(long type, int level, DateTime date)
        {
            return new SpecialDocumentState(date, type, null, new SpecialDocumentStateType { Id = type, Level = level }, null);
        }

        [Fact]
        public void StatesOrderByDateThenLevel()
        {
            var t = new DateTime(2024, 1, 1, 12, 0, 0);
            var doc = new SpecialDocument();
            doc.SpecialDocumentState.Add(State(1, 1, t));
            doc.SpecialDocumentState.Add(State(2, 2, t));
            Assert.Equal(2L, doc.CurrentState.SpecialDocumentStateType_Id);
            Assert.Equal(1L, doc.PreviousState.SpecialDocumentStateType_Id);

            doc.SpecialDocumentState.Add(State(7, 7, t.AddMinutes(2)));
            doc.SpecialDocumentState.Add(State(1, 1, t.AddMinutes(2).AddMilliseconds(10)));
            Assert.Equal(1L, doc.CurrentStateByChangedate.SpecialDocumentStateType_Id);
            Assert.Equal(7L, doc.ReturnStates[1].SpecialDocumentStateType_Id);
            Assert.False(doc.IsSpoiledPreviousStateByChangedate);

            var spoiled = new SpecialDocument();
            spoiled.SpecialDocumentState.Add(State(2, 2, t));
            spoiled.SpecialDocumentState.Add(State(5, 5, t.AddMinutes(1)));
            spoiled.SpecialDocumentState.Add(State(6, 6, t.AddMinutes(2)));
            Assert.True(spoiled.IsSpoiledPreviousStateByChangedate);
        }

        [Fact]
        public void NumbersAreMaskedAndCountedPerSubtype()
        {
            var block = new SpecialDocumentBlock { Subtype_Id = 12, StartNumber = 42, EndNumber = 141 };
            Assert.Equal("000042", block.StartNumberWithMask);
            Assert.Equal(100, block.Count);
            var taxi = new WriteOffItem(5, 7, null, null, new SpecialDocumentBlock { Subtype_Id = 53 });
            Assert.Equal("0000005", taxi.StartNumberWithMask);
            Assert.Equal(3, taxi.Count);
            Assert.Equal("Иванов И.П.", new Inspector { FullName = "Иванов Иван Петрович" }.InitialsName);
        }

        [Fact]
        public void BlocksCountPerSubtypeAndNotifyRangeChanges()
        {
            var block = new InspectorateSpecialDocumentBlock(1, 10, null, 0, 0, null,
                new SpecialDocumentBlock { Subtype_Id = 7, Subtype = new Subtype { Id = 7, Name = "Талон" } });
            string changed = null;
            block.PropertyChanged += (s, e) => changed = e.PropertyName;
            block.EndNumber = 20;
            ICountable countable = block;
            Assert.Equal("EndNumber", changed);
            Assert.Equal(7L, countable.Id);
            Assert.Equal(20, countable.Count);
            Assert.Equal("Талон", countable.Title);
        }
    }
}
