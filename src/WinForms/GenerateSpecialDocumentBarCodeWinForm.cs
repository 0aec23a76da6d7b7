/*
 * Builds a window where the user enters a series and a number range, then prints a sheet of QR
 * codes for them through the view model.
 */
using System.Drawing;
using System.Windows.Forms;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.Common.WinForms;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Формирование листа QR-кодов на серию и диапазон номеров спецбланков.
    /// </summary>
    public class GenerateSpecialDocumentBarCodeWinForm : AbstractViewWinForm
    {
        public GenerateSpecialDocumentBarCodeWinForm()
        {
            var viewModel = new GenerateSpecialDocumentBarCodeViewModel(this);
            Text = "Формирование QR-кодов спецбланков";
            ClientSize = new Size(640, 80);
            var fields = this.AddFieldsPanel();
            // Each box is bound to a view model property and writes to it on every change, so
            // Print sees the values as typed.
            fields.AddField("Серия", new TextBox { Width = 80 }, "Text", viewModel, "Serie");
            fields.AddField("Номера с", new TextBox { Width = 90 }, "Text", viewModel, "StartNumber");
            fields.AddField("по", new TextBox { Width = 90 }, "Text", viewModel, "EndNumber");
            // The templates type is read at click time.
            fields.AddButton("Печать", () => viewModel.Print(ClientOptionManager.TemplatesType));
        }
    }
}
