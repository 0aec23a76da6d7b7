using IS.DaldeNia.Core.Data;
using IS.DaldeNia.UI.Common.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.Views
{
    /// <summary>
    /// Объект формы редактирования акта о списании
    /// </summary>
    public interface IWriteOffActEditView: IEditView
    {
        /// <summary>
        /// Объект, открывающий форму редактирования документа для подписи.
        /// </summary>
        IExecutableForm<WriteOffAct> WriteOffActPersonEdit { get; }
    }
}
