/*
 * Checks SpecialDocument state ordering on in-memory objects with no store; State builds a state
 * whose type carries the given id and level.
 */
using System;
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
            // With two states at one time, CurrentState takes the higher level, type 2, while
            // CurrentStateByChangedate yields type 1.
            doc.SpecialDocumentState.Add(State(2, 2, t));
            doc.SpecialDocumentState.Add(State(1, 1, t));
            Assert.Equal(2L, doc.CurrentState.SpecialDocumentStateType_Id);
            Assert.Equal(1L, doc.PreviousState.SpecialDocumentStateType_Id);
            Assert.Equal(1L, doc.CurrentStateByChangedate.SpecialDocumentStateType_Id);

            // A type 7 state followed ten milliseconds later by type 1 makes type 7 the second
            // ReturnStates entry.
            doc.SpecialDocumentState.Add(State(7, 7, t.AddMinutes(2)));
            doc.SpecialDocumentState.Add(State(1, 1, t.AddMinutes(2).AddMilliseconds(10)));
            Assert.Equal(7L, doc.ReturnStates[1].SpecialDocumentStateType_Id);
            Assert.False(doc.IsSpoiledPreviousStateByChangedate);

            // The sequence 2, 5, 6, a minute apart, sets IsSpoiledPreviousStateByChangedate.
            var spoiled = new SpecialDocument();
            spoiled.SpecialDocumentState.Add(State(2, 2, t));
            spoiled.SpecialDocumentState.Add(State(5, 5, t.AddMinutes(1)));
            spoiled.SpecialDocumentState.Add(State(6, 6, t.AddMinutes(2)));
            Assert.True(spoiled.IsSpoiledPreviousStateByChangedate);
        }
    }
}
