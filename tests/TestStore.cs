/*
 * Gives each test its own copy of SeedData.xml from the output folder under a unique temp name,
 * points UnitOfWork.DataFile at it and signs in the inspector (2 by default).
 */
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
        /// <summary>
        /// Path of the copy made by the previous call; the next call deletes it, so only the latest
        /// copy is left on disk.
        /// </summary>
        private static string _last;

        public static string Fresh(long inspectorId = 2)
        {
            if (_last != null)
            {
                File.Delete(_last);
            }
            var path = _last = Path.Combine(Path.GetTempPath(), "DaldeNia_" + Guid.NewGuid().ToString("N") + ".xml");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SeedData.xml"), path);
            UnitOfWork.DataFile = path;
            Current.SignIn(inspectorId);
            return path;
        }
    }
}
