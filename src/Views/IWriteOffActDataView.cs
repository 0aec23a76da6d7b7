/*
 * Declares a data view over write-off acts, with a form for editing their items.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.UI.Common.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.Views
{
    public interface IWriteOffActDataView : IDataView<WriteOffAct>
    {
        IExecutableForm<WriteOffItem> WriteOffItemBlock { get; }
    }
}
