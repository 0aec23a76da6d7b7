using System;
using System.IO;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.Tests
{
    /// <summary>
    /// Свежая копия начальных данных во временном файле и вход инспектора.
    /// </summary>
    internal static class TestStore
    {
        public static string Fresh(long inspectorId = 2)
        {
            var path = Path.Combine(Path.GetTempPath(), "DaldeNia_" + Guid.NewGuid().ToString("N") + ".xml");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SeedData.xml"), path);
            UnitOfWork.DataFile = path;
            Current.SignIn(inspectorId);
            return path;
        }
    }
}
