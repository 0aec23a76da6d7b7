using Word = Microsoft.Office.Interop.Word;

namespace IS.DaldeNia.UI.Common.Helpers
{
    /// <summary>Заполнение документов Word по шаблонам: открытие, подстановка полей, показ готового документа.</summary>
    public static class WordHelper
    {
        /// <summary>Запускает Word.</summary>
        public static object OpenWorkbook()
        {
            return new Word.Application();
        }

        /// <summary>Открывает документ по шаблону в app (создаёт Word, если его нет).</summary>
        public static object GetDoc(string templateName, ref object app, object options)
        {
            if (app == null)
                app = new Word.Application();
            return ((Word.Application)app).Documents.Add(templateName);
        }

        /// <summary>Пишет значение в поле шаблона с именем placeholder.</summary>
        public static void SetTemplate(object doc, object app, string placeholder, string value)
        {
            ((Word.Document)doc).FormFields[placeholder].Result = value;
        }

        /// <summary>Показывает Word с документом (он остаётся открытым у пользователя).</summary>
        public static void ReleaseWord(object app, object doc)
        {
            if (app is Word.Application word)
                word.Visible = true;
        }
    }
}
