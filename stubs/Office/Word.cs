// Заглушка (stand-in) Word: не настоящий Word и не COM. Документы и значения полей шаблона хранятся в памяти;
// когда Word делают видимым, каждый открытый документ записывается простым текстом в папку DALDENIA_REPORTS.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>Заглушка приложения Word: открытые документы; при показе пишет их в файлы.</summary>
    public class Application
    {
        private bool _visible;

        /// <summary>Открытые документы.</summary>
        public Documents Documents { get; } = new Documents();

        /// <summary>Видимость; каждый показ записывает все открытые документы в файлы.</summary>
        public bool Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                if (!value)
                    return;
                foreach (Document doc in Documents.Items)
                    StandInOutput.Write(doc.Name + ".txt",
                        string.Format("# Заглушка Word, не настоящий Word: документ «{0}». Поля шаблона и их значения; текст шаблона не хранится.", doc.Name),
                        doc.FormFields.Items.Select(p => p.Key + ": " + p.Value.Result));
            }
        }
    }

    /// <summary>Открытые документы.</summary>
    public class Documents
    {
        internal readonly List<Document> Items = new List<Document>();

        /// <summary>Открывает новый документ по шаблону: шаблонов нет, документ пустой и называется по имени шаблона с номером.</summary>
        public Document Add(object Template = null)
        {
            var doc = new Document(StandInOutput.NewName(Template, "Документ", Items.Count + 1));
            Items.Add(doc);
            return doc;
        }
    }

    /// <summary>Документ Word.</summary>
    public class Document
    {
        internal Document(string name)
        {
            Name = name;
        }

        /// <summary>Имя документа.</summary>
        public string Name { get; }
        /// <summary>Поля шаблона.</summary>
        public FormFields FormFields { get; } = new FormFields();
    }

    /// <summary>Поля документа по имени; недостающее поле добавляется в конец (шаблон даёт те поля, что просят).</summary>
    public class FormFields
    {
        internal readonly List<KeyValuePair<string, FormField>> Items = new List<KeyValuePair<string, FormField>>();

        /// <summary>Поле по имени.</summary>
        public FormField this[object Index]
        {
            get
            {
                string name = Index.ToString();
                FormField field = Items.FirstOrDefault(p => p.Key == name).Value;
                if (field == null)
                    Items.Add(new KeyValuePair<string, FormField>(name, field = new FormField()));
                return field;
            }
        }
    }

    /// <summary>Поле документа.</summary>
    public class FormField
    {
        /// <summary>Текст поля.</summary>
        public string Result { get; set; } = "";
    }
}
