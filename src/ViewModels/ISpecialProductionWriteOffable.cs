/*
 * Implemented by views that can give OpenProductionWriteOffForm a form for writing off surrendered
 * plates.
 */
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public interface ISpecialProductionWriteOffable
    {
        IExecutableForm<SurrenderedGrz> GetWriteOffForm();
    }
}
