using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using Microsoft.Office.Core;
using System;
using System.IO;
using System.Windows;
using Excel = Microsoft.Office.Interop.Excel;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common;
using MessagingToolkit.QRCode.Codec;
using System.Windows.Forms;
using System.Globalization;
using IS.Core.Data;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.DAL.SMEV;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    /// <summary>
    /// Модель представления формирования штрих-кодов на спец.документы
    /// </summary>
    public class GenerateSpecialDocumentBarCodeViewModel : AbstractViewModel
    {
        /// <summary>
        /// Интерфейс
        /// </summary>
        private IView _view;

        /// <summary>
        /// Серия документа
        /// </summary>
        private string _serie;

        /// <summary>
        /// Конечный номер документа
        /// </summary>
        private string _endNumber;

        /// <summary>
        /// Начальный номер документа
        /// </summary>
        private string _startNumber;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="view">Интерфейс</param>
        public GenerateSpecialDocumentBarCodeViewModel(IView view)
        {
            _view = view;
        }

        /// <summary>
        /// Серия документов
        /// </summary>
        public string Serie
        {
            get
            {
                return _serie;
            }
            set
            {
                _serie = value;
                OnPropertyChanged(() => Serie);
            }
        }


        /// <summary>
        /// Конечное значение номера документов
        /// </summary>
        public string EndNumber
        {
            get
            {
                return _endNumber;
            }
            set
            {
                _endNumber = value;
                OnPropertyChanged(() => EndNumber);
            }
        }

        /// <summary>
        /// Начальное значение номера документов
        /// </summary>
        public string StartNumber
        {
            get
            {
                return _startNumber;
            }
            set
            {
                _startNumber = value;
                OnPropertyChanged(() => StartNumber);
            }
        }


        /// <summary>
        /// Печать спец. документов
        /// </summary>
        public void Print(string templatesType)
        {
            object xApp = null;
            Excel.Workbook fullName = null;
            try
            {
                _view.SetWaitCursor();

                //Если тип шаблонов HTML, то выводим уведомление о том, что печать возможно только при наличии установленного MS Office
                if (templatesType.Equals("2"))
                {
                    throw new Exception("Данный документ можно распечать только в MS Office!");
                }

                //Проверка полноты введенных данных
                if (string.IsNullOrWhiteSpace(Serie) ||
                    string.IsNullOrWhiteSpace(StartNumber) ||
                    string.IsNullOrWhiteSpace(EndNumber))
                {
                    _view.ShowMessage("Заполните все поля!",
                        MessageBoxButton.OK, MessageBoxImage.Hand); return;
                }
                // Both numbers are parsed as int, so a non-numeric or out-of-range value throws
                // and is reported by the catch below; an equal start and end, a single form, is
                // also rejected here.
                if (int.Parse(_startNumber) >= int.Parse(_endNumber))
                {
                    _view.ShowMessage("Начальное значение диапазона не может быть большим или равным конечному значению диапазона!",
                        MessageBoxButton.OK, MessageBoxImage.Hand); return;
                }



                var info = new SMEVAgent().GetGisGmpInfo();
                if (string.IsNullOrWhiteSpace(info.SenderIdentifire))
                {
                    _view.ShowMessage("Не заполнен код участника ГИС ГМП на сервисе СМЭВ",
                        MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                // The participant code is read as hexadecimal and written back in decimal, padded
                // to eight digits; a value above int range throws before anything is opened.
                long senderIdentifire = int.Parse(info.SenderIdentifire, NumberStyles.HexNumber);
                string senderIdentifireText = senderIdentifire.ToString().PadLeft(8, '0');

                //начальное значение номера документа
                int startNumber = int.Parse(StartNumber);
                //конечное значение номера документа
                int endNumber = int.Parse(EndNumber);

                
                // Excel is started before the template is taken, and GetXlc receives it by ref.
                xApp = ExcelHelper.OpenWorkbook();
                if (xApp != null)
                {
                    var referenceStyle = ((Excel.Application)xApp).ReferenceStyle;
                }
                //путь к шаблону
                fullName = ExcelHelper.GetXlc(ReportTemplateConsts.SpecialDocumentQRCodeGeneration, ref xApp, true);
                //Получим первый лист шаблона
                Excel.Worksheet ws = (Excel.Worksheet)ExcelHelper.GetSheet(fullName, 1);

                // The bounds are inclusive: start 10 and end 12 give three rows, indexes 0 to 2.
                for (int index = 0; index <= endNumber - startNumber; index++)
                {
                    // The code is participant(8) + region(2) + operation type(3) + a literal 0 +
                    // series(4) + number(6), e.g. series "12" and number 45 give ...0001 2000045
                    // after the prefix; a number over six digits widens the string.
                    string qrValue = string.Format("{0}{1:00}{2:000}0{3}{4:000000}", 
                        senderIdentifireText,
                        Current.RegionCode, 
                        PlatformOperationTypeConsts.ProtocolResolution,
                        Serie.PadLeft(4, '0'),
                        index + startNumber);
                    // The check digit is computed over the full string built above and appended
                    // last, so any change to that format changes every check digit.
                    qrValue += GISGMPHelper.GetControlSum(qrValue, false);
                    var qrEncoder = new QRCodeEncoder
                    {
                        QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE,
                        QRCodeScale = 2,
                        QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.H
                    };
                    var qrCodeImage = qrEncoder.Encode(qrValue);
                    
                    // Each image is written to the same file next to the executable and
                    // overwritten on the next pass, so it must be inserted into the sheet before
                    // the loop moves on; the bitmap itself is no longer needed once saved.
                    qrCodeImage.Save(Path.Combine(System.Windows.Forms.Application.StartupPath, "uinQR.jpeg"));
                    qrCodeImage.Dispose();

                    // Data rows start at sheet row 5, so row = index + 5; rows above it belong to
                    // the template header.
                    ExcelHelper.SetCell(ws, index + 5, 1, (index + 1).ToString());
                    ExcelHelper.SetCell(ws, index + 5, 2, 
                        string.Format("{0:0000}-{1:000000}", 
                            Serie.PadLeft(4, '0'), index + startNumber));
                    ExcelHelper.SetCell(ws, index + 5, 3, qrValue);
                    ExcelHelper.SetCellHeight(ws, index + 5, 1, 55);
                    
                    // The picture is placed at a fixed left offset and aligned to the top of the
                    // row's third cell, which SetCellHeight has just set to 55.
                    ws.Shapes.AddPicture(
                        Path.Combine(System.Windows.Forms.Application.StartupPath, "uinQR.jpeg"),
                        Microsoft.Office.Core.MsoTriState.msoFalse,
                        Microsoft.Office.Core.MsoTriState.msoCTrue,
                        240, (ws.Cells[(index + 5), 3] as Excel.Range).Top,
                        50, 50
                        );
                }
                // The border runs from row 4 down to the last data row, endNumber - startNumber +
                // 5.
                ExcelHelper.SetRangeBorder(ws, 4, 1, endNumber - startNumber + 5, 4);
                
                ExcelHelper.ReleaseExcel(xApp, fullName);
                return;
            }
            catch (Exception exc)
            {
                // Any failure, including parse errors and Excel errors, ends up here as a message
                // rather than propagating; an Excel already opened is released.
                if (xApp != null)
                {
                    ExcelHelper.ReleaseExcel(xApp, fullName);
                }
                _view.ShowMessage(
                    string.Format("Ошибка формирования QR-кодов: {0}", exc.Message), 
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                _view.SetDefaultCursor();
            }
        }
    }
}
