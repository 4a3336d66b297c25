global using ConfigurationEditor.Infrastructure.Adapters.ViewModels.Base;
