/*
 * These xUnit tests build providers through DBFactory and DBProviderFactory from the application's
 * configuration, then read private fields by reflection to see which entry was used. They cover
 * the default entry, a named entry, a factory given its own configuration source, and the upload
 * result. They also cover a double Dispose that traces only once, and configuration errors from an
 * unknown name or from a file whose entry lacks a server.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Xunit;

namespace Project.Practice.DB.Tests
{
    /// <summary>
    /// One class, so that no other test's Dispose trace runs beside DisposeTracesOnce.
    /// </summary>
    public class DBFactoryTests
    {
        /// <summary>
        /// Reads a private instance string field declared on DBProvider; a misspelled name makes
        /// GetField return null and the call then throws NullReferenceException.
        /// </summary>
        private static string Field(IDBProvider provider, string name)
        {
            return (string)typeof(DBProvider).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(provider);
        }

        [Fact]
        public void CreateProviderBuildsTheDefaultEntry()
        {
            using (IDBProvider provider = DBFactory.CreateProvider())
            {
                Assert.Equal("db1", Field(provider, "m_Server"));
                Assert.Equal("sales", Field(provider, "m_DirectoryPath"));
            }
        }

        [Fact]
        public void CreateProviderBuildsTheNamedEntryWithoutDatabase()
        {
            using (IDBProvider provider = DBFactory.CreateProvider("backup"))
            {
                Assert.Equal("reader", Field(provider, "m_UserId"));
                Assert.Equal("pw", Field(provider, "m_Password"));
                Assert.Equal("db2", Field(provider, "m_Server"));
                // The backup entry sets no database, so the directory path comes out as an empty
                // string rather than null.
                Assert.Equal(string.Empty, Field(provider, "m_DirectoryPath"));
            }
        }

        [Fact]
        public void FactoryBuildsFromTheSourceHandedIn()
        {
            DBProviderFactory factory = new DBProviderFactory(ConfigurationSourceFactory.Create());
            using (IDBProvider named = factory.Create("backup"), byDefault = factory.CreateDefault())
            {
                Assert.Equal("db2", Field(named, "m_Server"));
                Assert.Equal("db1", Field(byDefault, "m_Server"));
            }
        }

        [Fact]
        public void UploadFileReturnsTrue()
        {
            using (IDBProvider provider = DBFactory.CreateProvider())
            {
                // The file need not exist, because the upload is expected to report true even for
                // a missing path.
                Assert.True(provider.UploadFile("missing.txt"));
            }
        }

        [Fact]
        public void DisposeTracesOnce()
        {
            StringWriter writer = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            try
            {
                IDBProvider provider = DBFactory.CreateProvider();
                provider.Dispose();
                // The second Dispose must write nothing, since the expected output holds exactly
                // one trace line.
                provider.Dispose();
                // Flushed before the listener is removed, so the writer already holds the trace
                // when the assertion reads it.
                listener.Flush();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            Assert.Equal("FTPProvider finalizer called." + Environment.NewLine, writer.ToString());
        }

        [Fact]
        public void UnknownNameOrMissingServerEndsInConfigurationErrorsException()
        {
            Assert.Throws<ConfigurationErrorsException>(() => DBFactory.CreateProvider("nowhere"));
            DBProviderFactory factory = new DBProviderFactory(new BadFileSource());
            // Bad.config in the test output folder is expected to hold a "main" entry without a
            // server, and the exception message must mention the server.
            Assert.Contains("server", Assert.Throws<ConfigurationErrorsException>(() => factory.Create("main")).Message);
        }

        private class BadFileSource : IConfigurationSource
        {
            public ConfigurationSection GetSection(string sectionName)
            {
                ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                map.ExeConfigFilename = Path.Combine(AppContext.BaseDirectory, "Bad.config");
                return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).GetSection(sectionName);
            }
        }
    }
}
