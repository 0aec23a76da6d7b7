/*
 * Shows write-off acts in a register view and builds 1C-style exchange XML for suppliers.
 * WriteOffActMainDataViewModel keeps the act list sorted by number and lists every inspectorate
 * for selection. Picking an inspectorate reloads the list for that inspectorate and the
 * StartDate–EndDate range, but only once _initialized is set. Export1CHelper writes "Объект"
 * elements into a caller's XmlDocument, numbering each one from the shared static NPP counter and
 * recording the number for the entity's Id. Its dictionaries and counter are static, so all
 * callers in the process share them.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using IS.DaldeNia.Core.Data.Domain.SpecialDocument.Views;
using IS.DaldeNia.Core.Data.Extensions;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common.Reporting;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.ViewModels.Controls;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public class WriteOffActMainDataViewModel :
        AbstractRegisterDataViewModel<WriteOffActView, Core.Data.WriteOffAct, WriteOffActViewDAO, IDataView<Core.Data.WriteOffAct>>
    {
        public WriteOffActMainDataViewModel(IDataView<Core.Data.WriteOffAct> view)
            : base(view)
        {
            ((CollectionView)DataCollection).SortDescriptions.Add(new SortDescription(GetPropertyName((WriteOffActView x) => x.Number), ListSortDirection.Ascending));

            // Filled once, from every record the Inspectorate DAO returns; it is not reloaded
            // later in this class.
            InspectorateList = new ListCollectionView(GetDAO<InspectorateDAO>().GetAll());
        }

        #region implemented abstract members of AbstractDataViewModel

        /// <summary>
        /// Performs no check and reports true for every act.
        /// </summary>
        protected override bool CheckPersonViolations()
        {
            return true;
        }

        protected override void Print()
        {
            throw new System.NotImplementedException();
        }

        protected override Core.Data.Consts.PersonOperationPage OperationType
        {
            get { throw new System.NotImplementedException(); }
        }

        #endregion

        /// <summary>
        /// A single bar holding only ShowCommand.
        /// </summary>
        protected override void CreateToolBar()
        {
            var barMain = new BarModel();

            barMain.Commands.Add(ShowCommand);

            Bars.Add(barMain);
        }

        private Inspectorate _inspectorate;
        public Inspectorate Inspectorate
        {
            get { return _inspectorate; }
            set
            {
                // Setting the same reference again does nothing, so there is no reload and no
                // notification.
                if (_inspectorate != value)
                {
                    _inspectorate = (value == null) ? null : value;

                    // The list is reloaded before PropertyChanged is raised, so anything reacting
                    // to the notification already sees acts for the new inspectorate.
                    RefreshCollection();

                    OnPropertyChanged(() => Inspectorate);
                }
            }
        }

        /// <summary>
        /// Before initialization this does nothing, so setting Inspectorate early leaves the list
        /// as it is. Otherwise it fetches acts for the selected inspectorate and the
        /// StartDate–EndDate range, and CollectionHelper.Refresh applies them to DataCollection
        /// along with item.
        /// </summary>
        protected override void RefreshCollection(WriteOffActView item)
        {
            if (_initialized)
            {
                CollectionHelper.Refresh(DataCollection, Client.Get(Inspectorate, StartDate, EndDate), item);
            }
        }

        /// <summary>
        /// Same reload as RefreshCollection, but it passes null in place of the selected
        /// Inspectorate and null as the item. The cast gives null the static type Inspectorate, so
        /// the call binds as RefreshCollection's call does.
        /// </summary>
        public void Refresh1()
        {
            if (_initialized)
            {
                CollectionHelper.Refresh(DataCollection, Client.Get((Inspectorate)null, StartDate, EndDate), null);
            }
        }
    }

    public static class Export1CHelper
    {
        /// <summary>
        /// Map each exported entity's Id, or a string key for SerieBSONPP, to the Нпп number it was
        /// given. No initializer exists in this class, so a dictionary must be assigned before the
        /// matching Add method uses it.
        /// </summary>
        public static Dictionary<long, int> SupplierNPP;
        public static Dictionary<long, int> BSONPP;
        public static Dictionary<string, int> SerieBSONPP;
        public static Dictionary<long, int> RegionReceiptInvoiceWaybillNPP;
        public static Dictionary<long, int> TsmoNPP;
        public static Dictionary<long, int> ContragentFLNPP;
        public static Dictionary<long, int> ContragentNPP;
        public static Dictionary<long, int> EmployeeNPP;
        public static Dictionary<long, int> InspectorateReceiptInvoiceWaybillNPP;
        public static Dictionary<long, int> WriteOffActNPP;

        /// <summary>
        /// Next Нпп number to hand out. It is shared by every Add method and only grows, so numbers
        /// stay unique within one export unless it is reset between runs.
        /// </summary>
        public static int NPP;

        /// <summary>
        /// Appends one "Свойство" element with "Имя" = name and "Тип" = code. A non-null value
        /// becomes an "Значение" child with a text node, and null becomes an empty "Пусто" child
        /// instead. So AddProperty(doc, n, "Код", "Строка", "17") gives Свойство Имя="Код"
        /// Тип="Строка" containing Значение with text 17.
        /// </summary>
        public static void AddProperty(System.Xml.XmlDocument _doc, System.Xml.XmlElement parentNode, string name, string code, string value)
        {
            var propertyNode = _doc.CreateElement("Свойство");
            propertyNode.SetAttribute("Имя", name);
            propertyNode.SetAttribute("Тип", code);

            System.Xml.XmlElement valueNode = null;
            if (value != null)
            {
                valueNode = _doc.CreateElement("Значение");
                valueNode.AppendChild(_doc.CreateTextNode(value));
            }
            else
            {
                valueNode = _doc.CreateElement("Пусто");
            }

            propertyNode.AppendChild(valueNode);

            parentNode.AppendChild(propertyNode);
        }

        //Добавление Контрагента
        public static void AddSupplier(System.Xml.XmlDocument _doc, System.Xml.XmlNode parentNode, Supplier supplier)
        {
            // Dictionary.Add throws ArgumentException if the same supplier Id is exported twice.
            // The entry is written before any XML is built, so it stays even if a later step
            // fails.
            SupplierNPP.Add(supplier.Id, NPP);

            var objectNode = _doc.CreateElement("Объект");

            objectNode.SetAttribute("Нпп", NPP.ToString());
            objectNode.SetAttribute("Тип", "СправочникСсылка.Контрагенты");
            objectNode.SetAttribute("ИмяПравила", "Контрагенты");
            objectNode.SetAttribute("НеЗамещать", "true");

            var referenceNode = _doc.CreateElement("Ссылка");
            // The "Ссылка" child repeats the object's Нпп. For example, with NPP at 5, both get
            // Нпп="5", SupplierNPP[supplier.Id] = 5, and NPP then becomes 6.
            referenceNode.SetAttribute("Нпп", NPP.ToString());
            objectNode.AppendChild(referenceNode);

            // Code, name and the group flag go under "Ссылка". The remaining properties go
            // directly under "Объект", most of them written as "Пусто".
            AddProperty(_doc, referenceNode, "Код", "Строка", supplier.Code);
            AddProperty(_doc, referenceNode, "Наименование", "Строка", supplier.Name);
            AddProperty(_doc, referenceNode, "ЭтоГруппа", "Булево", "false");
            AddProperty(_doc, objectNode, "НаименованиеДП", "Строка", null);
            AddProperty(_doc, objectNode, "НаименованиеРП", "Строка", null);
            AddProperty(_doc, objectNode, "ПометкаУдаления", "Булево", "false");
            AddProperty(_doc, objectNode, "Родитель", "СправочникСсылка.Контрагенты", null);
            AddProperty(_doc, objectNode, "НаименованиеСокращенное", "Строка", null);
            AddProperty(_doc, objectNode, "АдминистраторНачислений", "Булево", null);    

            // The counter advances before the object is attached, so the next Add call gets a
            // fresh number even though this one is not yet in the tree.
            NPP++;

            parentNode.AppendChild(objectNode);
        }

        //Добавление БСО
        public static void AddBSO(System.Xml.XmlDocument _doc, System.Xml.XmlNode parentNode, Subtype subtype)
        {
        }

        public static void AddSerieBSO(System.Xml.XmlDocument _doc, System.Xml.XmlNode parentNode, SpecialDocumentBlock specialDocumentBlock)
        {
        }

        public static void AddContragentFL(System.Xml.XmlDocument _doc, System.Xml.XmlNode parentNode, Inspector inspector)
        {
        }

        public static void AddContragent(System.Xml.XmlDocument _doc, System.Xml.XmlNode parentNode, Inspector inspector)
        {
        }

        public static void AddEmployee(System.Xml.XmlDocument _doc, System.Xml.XmlNode parentNode, Inspector inspector)
        {
        }

        public static void AddTsmo(System.Xml.XmlDocument _doc, System.Xml.XmlNode parentNode, Inspector inspector)
        {
        }

        public static void AddRegionReceiptInvoiceWaybill(System.Xml.XmlDocument _doc, System.Xml.XmlNode parentNode, RegionReceiptInvoiceWaybill regionReceiptInvoiceWaybill)
        {
        }

        public static void AddInspectorateReceiptInvoiceWaybill(System.Xml.XmlDocument _doc, System.Xml.XmlNode parentNode, InspectorateReceiptInvoiceWaybill inspectorateReceiptInvoiceWaybill)
        {
        }

        public static void AddWriteOffAct(System.Xml.XmlDocument _doc, System.Xml.XmlNode parentNode, Core.Data.WriteOffAct writeOffAct)
        {
        }
    }
}
