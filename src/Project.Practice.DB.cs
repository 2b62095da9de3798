/*
 * Builds IDBProvider instances from the "dbConfiguration" configuration section through the
 * Enterprise Library object builder. DBFactory creates a DBProviderFactory over a fresh
 * configuration source and asks it for a named or default provider. The attributes on IDBProvider
 * send that request to DBDataRetriever, which turns an empty name into the section's default
 * provider name. They also send it to DBCustomFactory, which looks up the matching DBData element.
 * The Assembler attribute on DBData then sends that element to DBAssembler, which constructs a
 * DBProvider from the element's credentials.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ObjectBuilder;
using Microsoft.Practices.ObjectBuilder;

namespace Project.Practice.DB
{
    #region DBCustomFactory

    /// <summary>
    /// Looks up the DBData element for a resolved provider name; the assembler named on DBData
    /// turns that element into an object.
    /// </summary>
    public class DBCustomFactory : AssemblerBasedCustomFactory<IDBProvider, Configuration.DBData>
    {
        protected override Project.Practice.DB.Configuration.DBData GetConfiguration(string name, IConfigurationSource configurationSource)
        {
            // If the source has no "dbConfiguration" section, this cast yields null and the next
            // line throws a NullReferenceException.
            Configuration.DBSettings settings = (Configuration.DBSettings)configurationSource.GetSection(Configuration.DBSettings.SectionName);
            return settings.DBProviders.Get(name);
        }
    }
    #endregion

    #region DBProviderFactory

    /// <summary>
    /// Typed entry point whose Create and CreateDefault resolve IDBProvider through the attributes
    /// declared on the interface.
    /// </summary>
    public class DBProviderFactory : NameTypeFactoryBase<IDBProvider>
    {
        protected DBProviderFactory()
            : base()
        {
        }

        public DBProviderFactory(IConfigurationSource configurationSource)
            : base(configurationSource)
        {
        }
    }

    #endregion
}

namespace Project.Practice.DB.Configuration
{
    #region DBAssembler

    public class DBAssembler : IAssembler<IDBProvider, DBData>
    {
        #region IAssembler<IDBProvider,DBData> Members

        /// <summary>
        /// Receives the DBData element found by DBCustomFactory; the context, source and reflection
        /// cache are not used.
        /// </summary>
        public IDBProvider Assemble(IBuilderContext context, Project.Practice.DB.Configuration.DBData dbData, IConfigurationSource configurationSource, ConfigurationReflectionCache reflectionCache)
        {
            // The configured Database value is passed as the fourth argument and so ends up in
            // m_DirectoryPath.
            return new DBProvider(dbData.UserId, dbData.Password, dbData.Server, dbData.Database);
        }

        #endregion

    }
    #endregion
}

namespace Project.Practice.DB
{
    /// <summary>
    /// CustomFactory chooses how configuration becomes an instance, and ConfigurationNameMapper
    /// resolves null or empty names to the default provider.
    /// </summary>
    [CustomFactory(typeof(DBCustomFactory))]
    [ConfigurationNameMapper(typeof(Configuration.DBDataRetriever))]
    public interface IDBProvider
        : IDisposable
    {
        #region Function Declaration

        bool UploadFile(string filePath);

        #endregion
    }

    /// <summary>
    /// Links this implementation to DBData as its configuration element type.
    /// </summary>
    [ConfigurationElementType(typeof(Configuration.DBData))]
    public class DBProvider
        : IDBProvider
    {
        #region Variable Declaration

        protected string m_UserId = string.Empty;
        protected string m_Password = string.Empty;
        protected string m_Server = string.Empty;
        protected string m_DirectoryPath = string.Empty;

        private bool m_Disposed = false;

        #endregion

        public DBProvider()
        {
        }

        /// <summary>
        /// Stores the values without validating them, so null configuration values stay null.
        /// </summary>
        public DBProvider(string userId, string password, string server, string directoryPath)
        {
            this.m_UserId = userId;
            this.m_Password = password;
            this.m_Server = server;
            this.m_DirectoryPath = directoryPath;
        }

        #region Function Definition

        /// <summary>
        /// Explicit implementation, so callers reach it only through an IDBProvider reference; it
        /// returns true for any filePath.
        /// </summary>
        bool IDBProvider.UploadFile(string filePath)
        {
            return true;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Suppressing finalization after the managed dispose keeps the finalizer from running
        /// Dispose(false) a second time.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Both the disposing and finalizer paths share this body; the disposing flag does not
        /// change what it does.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.m_Disposed)
            {
                // Tracing is skipped during runtime shutdown, and the m_Disposed check limits it
                // to the first call.
                if (!Environment.HasShutdownStarted)
                    Trace.WriteLine("FTPProvider finalizer called.");
            }

            // Set on every call, so a second Dispose or a later finalizer writes nothing.
            this.m_Disposed = true;
        }

        #endregion

        ~DBProvider()
        {
            this.Dispose(false);
        }
    }
}

namespace Project.Practice.DB
{
    public static class DBFactory
    {
        public static IDBProvider CreateProvider()
        {
            try
            {
                // Each call builds a new configuration source, so configuration is read again for
                // every provider created.
                DBProviderFactory factory = new DBProviderFactory(ConfigurationSourceFactory.Create());
                // The default provider name comes from DBDataRetriever.MapName, because no name is
                // supplied.
                return factory.CreateDefault();
            }
            catch (ConfigurationErrorsException)
            {
                // Configuration errors are rethrown unchanged, keeping their original stack trace.
                throw;
            }
        }

        public static IDBProvider CreateProvider(string name)
        {
            try
            {
                DBProviderFactory factory = new DBProviderFactory(ConfigurationSourceFactory.Create());
                // A null or empty name is also mapped to the default provider by DBDataRetriever.
                return factory.Create(name);
            }
            catch (ConfigurationErrorsException)
            {
                throw;
            }
        }
    }
}

namespace Project.Practice.DB.Configuration
{
    /// <summary>
    /// Both the provider collection and the default provider name are required attributes of the
    /// section.
    /// </summary>
    public class DBSettings : SerializableConfigurationSection
    {
        #region Property Declaration

        public const string SectionName = "dbConfiguration";
        private const string DBProvidersProperty = "dbProviders";
        private const string DefaultDBProviderProperty = "defaultDBProvider";

        [ConfigurationProperty(DBProvidersProperty, IsRequired = true)]
        public NameTypeConfigurationElementCollection<DBData> DBProviders
        {
            get
            {
                return (NameTypeConfigurationElementCollection<DBData>)this[DBProvidersProperty];
            }
        }

        [ConfigurationProperty(DefaultDBProviderProperty, IsRequired = true)]
        public string DefaultDBProvider
        {
            get
            {
                return (string)this[DefaultDBProviderProperty];
            }
        }


        #endregion
    }

    #region DBData

    /// <summary>
    /// The Assembler attribute tells the object builder to build providers from this element
    /// through DBAssembler.
    /// </summary>
    [Assembler(typeof(DBAssembler))]
    public class DBData : NameTypeConfigurationElement
    {
        #region Property Declaration

        private const string userIdProperty = "userID";
        private const string passwordProperty = "password";
        private const string serverProperty = "server";
        private const string databaseProperty = "database";


        [ConfigurationProperty(userIdProperty, IsRequired = true)]
        public string UserId
        {
            get
            {
                return (string)this[userIdProperty];
            }
            set
            {
                this[userIdProperty] = value;
            }
        }

        [ConfigurationProperty(passwordProperty, IsRequired = true)]
        public string Password
        {
            get
            {
                return (string)this[passwordProperty];
            }
            set
            {
                this[passwordProperty] = value;
            }
        }

        [ConfigurationProperty(serverProperty, IsRequired = true)]
        public string Server
        {
            get
            {
                return (string)this[serverProperty];
            }
            set
            {
                this[serverProperty] = value;
            }
        }

        /// <summary>
        /// Database is the only optional attribute; userID, password and server must be present.
        /// </summary>
        [ConfigurationProperty(databaseProperty, IsRequired = false)]
        public string Database
        {
            get
            {
                return (string)this[databaseProperty];
            }
            set
            {
                this[databaseProperty] = value;
            }
        }


        #endregion

        #region Constructors

        /// <summary>
        /// The parameterless form defaults the name to "DBData" and the type to IDBProvider.
        /// </summary>
        public DBData()
            : base("DBData", typeof(IDBProvider))
        {

        }

        public DBData(string name, Type type)
            : base(name, type)
        {

        }

        #endregion
    }
    #endregion



    internal class DBDataRetriever : IConfigurationNameMapper
    {
        #region IConfigurationNameMapper Members

        public string MapName(string name, IConfigurationSource configurationSource)
        {
            string result;

            // Only a null or empty name reads the section; the cast gives null if the section is
            // absent, and reading DefaultDBProvider then throws.
            if (string.IsNullOrEmpty(name))
            {
                DBSettings settings = (DBSettings)configurationSource.GetSection(DBSettings.SectionName);
                result = settings.DefaultDBProvider;
            }
            else
            {
                result = name;
            }
            return result;
        }

        #endregion
    }

}
