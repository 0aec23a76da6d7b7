/*
 * Declares an edit form bound to SurrenderedGrzWriteOffAct that adds no members or setup beyond
 * its generic base class.
 */
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.UI.Common.WinForms;
using IS.DaldeNia.Core.Data;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    public class FakeSurrenderedGrzWriteOffActEditWinForm : AbstractEditWinForm<SurrenderedGrzWriteOffAct>
    {
        public FakeSurrenderedGrzWriteOffActEditWinForm() :base()
        {
        }

    }    
}
