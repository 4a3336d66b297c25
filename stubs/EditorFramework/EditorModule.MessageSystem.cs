// Stand-in for the editor shell's document contracts (not this project's code): called members only.
using CommunityToolkit.Mvvm.ComponentModel;
using UniformResourceName;

namespace EditorModule.MessageSystem
{
    /// <summary>A document the shell shows as a tab.</summary>
    public abstract class TabDocument : ObservableObject
    {
        private string _title = string.Empty;
        private object? _context;

        protected TabDocument(Guid uniqueId) => UniqueId = uniqueId;

        public Guid UniqueId { get; }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public object? Context
        {
            get => _context;
            set => SetProperty(ref _context, value);
        }

        public abstract Urn DocumentUrn { get; }

        public abstract bool IsModified();

        /// <summary>Called by the shell when the tab closes; false keeps it open.</summary>
        public virtual bool OnClose() => true;
    }

    /// <summary>Creates the documents of one kind, found by the shell through its URN.</summary>
    public interface IDocumentFactoryV2
    {
        Urn DocumentUrn { get; }

        Task<TabDocument?> CreateDocument(Guid componentUId);
    }

    /// <summary>The shell's error sink for view models.</summary>
    public interface IErrorChannel
    {
        Task Send(Exception exception);
    }
}
