// Stand-in for Enterprise Library's Common configuration block and ObjectBuilder, which no package
// registry here serves. It holds only what src/Project.Practice.DB.cs calls or derives from, and joins
// the parts through the attributes that the library's types carry.
using System;
using System.ComponentModel;
using System.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ObjectBuilder;
using Microsoft.Practices.ObjectBuilder;

namespace Microsoft.Practices.ObjectBuilder
{
    /// <summary>
    /// IBuilderContext has no members in this stub, unlike ObjectBuilder's interface, which carries
    /// the build chain, locator and policies; the stub factory below only ever passes null for it.
    /// </summary>
    public interface IBuilderContext
    {
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public interface IConfigurationSource
    {
        ConfigurationSection GetSection(string sectionName);
    }

    public static class ConfigurationSourceFactory
    {
        public static IConfigurationSource Create()
        {
            return new SystemConfigurationSource();
        }

        /// <summary>
        /// Reads the application's configuration file, again on each call.
        /// </summary>
        private class SystemConfigurationSource : IConfigurationSource
        {
            public ConfigurationSection GetSection(string sectionName)
            {
                ConfigurationManager.RefreshSection(sectionName);
                return (ConfigurationSection)ConfigurationManager.GetSection(sectionName);
            }
        }
    }

    public class NameTypeFactoryBase<T>
    {
        private IConfigurationSource m_ConfigurationSource;

        protected NameTypeFactoryBase()
            : this(ConfigurationSourceFactory.Create())
        {
        }

        public NameTypeFactoryBase(IConfigurationSource configurationSource)
        {
            this.m_ConfigurationSource = configurationSource;
        }

        public T CreateDefault()
        {
            return this.Create(null);
        }

        /// <summary>
        /// Maps the name through T's [ConfigurationNameMapper], then builds T through its [CustomFactory].
        /// </summary>
        public T Create(string name)
        {
            ConfigurationNameMapperAttribute mapper = (ConfigurationNameMapperAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(ConfigurationNameMapperAttribute));
            if (mapper != null)
            {
                name = ((IConfigurationNameMapper)Activator.CreateInstance(mapper.NameMapperType)).MapName(name, this.m_ConfigurationSource);
            }
            CustomFactoryAttribute factory = (CustomFactoryAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(CustomFactoryAttribute));
            ICustomFactory customFactory = (ICustomFactory)Activator.CreateInstance(factory.FactoryType);
            return (T)customFactory.CreateObject(null, name, this.m_ConfigurationSource, new ConfigurationReflectionCache());
        }
    }

    public class SerializableConfigurationSection : ConfigurationSection
    {
    }

    public class NameTypeConfigurationElement : ConfigurationElement
    {
        private const string nameProperty = "name";
        private const string typeProperty = "type";

        public NameTypeConfigurationElement(string name, Type type)
        {
            this.Name = name;
            this.Type = type;
        }

        [ConfigurationProperty(nameProperty, IsKey = true, IsRequired = true)]
        public string Name
        {
            get
            {
                return (string)this[nameProperty];
            }
            set
            {
                this[nameProperty] = value;
            }
        }

        [ConfigurationProperty(typeProperty, IsRequired = true)]
        [TypeConverter(typeof(TypeNameConverter))]
        public Type Type
        {
            get
            {
                return (Type)this[typeProperty];
            }
            set
            {
                this[typeProperty] = value;
            }
        }
    }

    public class NameTypeConfigurationElementCollection<T> : ConfigurationElementCollection
        where T : NameTypeConfigurationElement, new()
    {
        /// <summary>
        /// Returns null when no element has the name.
        /// </summary>
        public T Get(string name)
        {
            return (T)this.BaseGet(name);
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new T();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((T)element).Name;
        }
    }

    /// <summary>
    /// The constructor drops its type argument in this stub, unlike Enterprise Library's attribute,
    /// which keeps it as ConfigurationType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigurationElementTypeAttribute : Attribute
    {
        /// <summary>
        /// Names the element class of a provider type; every element here is the collection's own T.
        /// </summary>
        public ConfigurationElementTypeAttribute(Type configurationType)
        {
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ObjectBuilder
{
    public interface ICustomFactory
    {
        object CreateObject(IBuilderContext context, string name, IConfigurationSource configurationSource, ConfigurationReflectionCache reflectionCache);
    }

    public interface IAssembler<TObject, TConfiguration>
    {
        TObject Assemble(IBuilderContext context, TConfiguration objectConfiguration, IConfigurationSource configurationSource, ConfigurationReflectionCache reflectionCache);
    }

    public interface IConfigurationNameMapper
    {
        string MapName(string name, IConfigurationSource configurationSource);
    }

    /// <summary>
    /// ConfigurationReflectionCache is empty in this stub, unlike Enterprise Library's class, which
    /// caches attribute lookups on configuration types.
    /// </summary>
    public class ConfigurationReflectionCache
    {
    }

    /// <summary>
    /// Gets the configuration for the name and hands it to the [Assembler] type on its class.
    /// </summary>
    public abstract class AssemblerBasedCustomFactory<TObject, TConfiguration> : ICustomFactory
        where TConfiguration : class
    {
        protected abstract TConfiguration GetConfiguration(string name, IConfigurationSource configurationSource);

        public object CreateObject(IBuilderContext context, string name, IConfigurationSource configurationSource, ConfigurationReflectionCache reflectionCache)
        {
            TConfiguration objectConfiguration = this.GetConfiguration(name, configurationSource);
            if (objectConfiguration == null)
            {
                throw new ConfigurationErrorsException(string.Format("No configuration named '{0}' was found.", name));
            }
            AssemblerAttribute assembler = (AssemblerAttribute)Attribute.GetCustomAttribute(objectConfiguration.GetType(), typeof(AssemblerAttribute));
            return ((IAssembler<TObject, TConfiguration>)Activator.CreateInstance(assembler.AssemblerType)).Assemble(context, objectConfiguration, configurationSource, reflectionCache);
        }
    }

    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public class CustomFactoryAttribute : Attribute
    {
        public CustomFactoryAttribute(Type factoryType)
        {
            this.FactoryType = factoryType;
        }

        public Type FactoryType { get; }
    }

    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public class ConfigurationNameMapperAttribute : Attribute
    {
        public ConfigurationNameMapperAttribute(Type nameMapperType)
        {
            this.NameMapperType = nameMapperType;
        }

        public Type NameMapperType { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AssemblerAttribute : Attribute
    {
        public AssemblerAttribute(Type assemblerType)
        {
            this.AssemblerType = assemblerType;
        }

        public Type AssemblerType { get; }
    }
}
