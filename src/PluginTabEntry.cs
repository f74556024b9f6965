using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using FileCopyExec_V2_Plugin.Views;

namespace FileCopyExec_V2_Plugin
{
    internal sealed class PluginTabEntry(string id, string name, JsonObject settings,
        bool isAddTab = false) : INotifyPropertyChanged
    {
        public string Id { get; } = id;
        public bool IsAddTab { get; } = isAddTab;

        private string _name = name;
        public string Name
        {
            get => _name;
            private set
            {
                if (_name == value) return;
                _name = value;
                OnPropertyChanged();
            }
        }

        private string _editName = name;
        public string EditName
        {
            get => _editName;
            set
            {
                if (_editName == value) return;
                _editName = value;
                OnPropertyChanged();
            }
        }

        private bool _isEditing;
        public bool IsEditing
        {
            get => _isEditing;
            private set
            {
                if (_isEditing == value) return;
                _isEditing = value;
                OnPropertyChanged();
            }
        }

        private bool _canClose;
        public bool CanClose
        {
            get => _canClose;
            private set
            {
                if (_canClose == value) return;
                _canClose = value;
                OnPropertyChanged();
            }
        }

        public JsonObject Settings { get; set; } = settings;

        private MainTabView? _view;
        public MainTabView? View
        {
            get => _view;
            set
            {
                if (ReferenceEquals(_view, value)) return;
                _view = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public void BeginRename()
        {
            EditName = Name;
            IsEditing = true;
        }

        public bool CommitRename()
        {
            if (!IsEditing) return false;
            var name = EditName.Trim();
            IsEditing = false;

            if (name.Length == 0 || name == Name)
            {
                EditName = Name;
                return false;
            }

            Name = name;
            EditName = name;
            return true;
        }

        public void CancelRename()
        {
            EditName = Name;
            IsEditing = false;
        }

        public void SetCanClose(bool canClose) => CanClose = canClose;

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
