using FileCopyExec_V2_Plugin.Views;
using STCM.Core.Resources.Services;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using STCM.Core.Resources.Models;

namespace FileCopyExec_V2_Plugin
{
    internal static class PluginIdentity
    {
        private const string NameOverride = "";

        public static string Name =>
            string.IsNullOrWhiteSpace(NameOverride)
                ? Path.GetFileNameWithoutExtension(typeof(FileCopyExec_V2_PluginView).Assembly.Location)
                    is { Length: > 0 } fileName
                        ? fileName
                        : typeof(FileCopyExec_V2_PluginView).Namespace
                            ?? throw new InvalidOperationException("The plugin namespace is unavailable.")
                : NameOverride;
    }

    [STCM_Plugin]
    public partial class FileCopyExec_V2_PluginView : PluginBase
    {
        private const string TabsKey = "Tabs";
        private const string SelectedTabIdKey = "SelectedTabId";

        private readonly ObservableCollection<PluginTabEntry> _tabs = [];
        private PluginSettingsService? _settingsService;
        private JsonObject _configuration = [];
        private bool _isInitializing;
        private bool _isInitialized;
        private bool _tabsRestored;
        private bool _isDraggingTabs;
        private Point _dragStartPoint;
        private PluginTabEntry? _dragCandidate;

        public override string Name => PluginIdentity.Name;

        public override string TabName => Name.Replace('_', ' ');

        public override string Author => "TelleVan Dev Team";

        public override string Description => "File Copy and Execute Plugin";

        public override string Version =>
            typeof(FileCopyExec_V2_PluginView).Assembly.GetName().Version?.ToString() ?? "1.0.0.0";

        public override UserControl GetExtensionControl() => this;

        public FileCopyExec_V2_PluginView()
        {
            InitializeComponent();
        }

        public override void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }

            base.Initialize();
            var completed = false;

            try
            {
                if (!_tabsRestored)
                {
                    _settingsService = new PluginSettingsService(
                        typeof(FileCopyExec_V2_PluginView).Assembly,
                        Name);

                    var result = _settingsService.GetSettings();
                    if (result.Status is not ResultStatus.Success and not ResultStatus.NotFound ||
                        result.Status == ResultStatus.Success && result.Data is null)
                    {
                        var message = $"Failed to load plugin settings ({result.Status}): {result.Message}";
                        NotificationService.Notifications.Raise(message, NotificationService.AlertLevel.Error, "STCM Alert", null, false, true);
                        throw new InvalidDataException(message);
                    }

                    _configuration = result.Data ?? [];
                    PluginTabs.ItemsSource = _tabs;
                    RestoreTabs();
                    _tabsRestored = true;
                }

                _isInitialized = true;
                completed = true;
            }
            finally
            {
                if (!completed)
                {
                    _isInitializing = true;
                    _tabs.Clear();
                    _isInitializing = false;
                    _settingsService = null;
                    base.Cleanup();
                }
            }
        }

        public override void Cleanup()
        {
            if (!_isInitialized)
            {
                return;
            }

            _isInitialized = false;
            base.Cleanup();
        }

        private void RestoreTabs()
        {
            _isInitializing = true;
            if (_configuration[TabsKey] is JsonArray tabs)
            {
                foreach (var node in tabs)
                {
                    if (node is not JsonObject saved)
                    {
                        throw new InvalidDataException("A saved plugin tab entry is invalid.");
                    }

                    var id = saved["Id"]?.GetValue<string>() ?? throw new InvalidDataException("A saved plugin tab has no ID.");
                    var name = saved["Name"]?.GetValue<string>() ?? throw new InvalidDataException("A saved plugin tab has no name.");
                    var settings = saved["Settings"] is JsonObject configured
                        ? (JsonObject)configured.DeepClone()
                        : MainTabView.CreateDefaultSettings();
                    _tabs.Add(new PluginTabEntry(id, name, settings));
                }
            }

            if (_tabs.Count == 0)
            {
                _tabs.Add(CreateTab());
            }

            _tabs.Add(CreateAddTabPlaceholder());
            UpdateCloseButtons();

            var selectedTabId = _configuration[SelectedTabIdKey]?.GetValue<string>();
            PluginTabs.SelectedItem = _tabs.FirstOrDefault(tab => !tab.IsAddTab && tab.Id == selectedTabId) ?? _tabs[0];
            _isInitializing = false;

            if (PluginTabs.SelectedItem is PluginTabEntry selectedTab)
            {
                EnsureTabView(selectedTab);
            }

            SaveConfiguration();
        }

        private PluginTabEntry CreateTab()
        {
            string name;
            var index = 1;
            do
            {
                name = $"Tab {index++}";
            }
            while (_tabs.Any(tab => string.Equals(tab.Name, name, StringComparison.OrdinalIgnoreCase)));

            return new PluginTabEntry(Guid.NewGuid().ToString("N"), name, MainTabView.CreateDefaultSettings());
        }

        private static PluginTabEntry CreateAddTabPlaceholder() =>
            new("__add_tab__", string.Empty, [], isAddTab: true);

        private void UpdateCloseButtons()
        {
            var canClose = _tabs.Count(tab => !tab.IsAddTab) > 1;
            foreach (var tab in _tabs.Where(tab => !tab.IsAddTab))
            {
                tab.SetCanClose(canClose);
            }
        }

        private void EnsureTabView(PluginTabEntry tab)
        {
            tab.View ??= new MainTabView((JsonObject)tab.Settings.DeepClone(),
                settings => SaveTabSettings(tab, settings));
        }

        private void SaveTabSettings(PluginTabEntry tab, JsonObject settings)
        {
            tab.Settings = (JsonObject)settings.DeepClone();
            SaveConfiguration();
        }

        private void SaveConfiguration()
        {
            if (_settingsService is null || _isInitializing)
            {
                return;
            }

            var tabs = new JsonArray();
            foreach (var tab in _tabs.Where(tab => !tab.IsAddTab))
            {
                tabs.Add(new JsonObject
                {
                    ["Id"] = tab.Id,
                    ["Name"] = tab.Name,
                    ["Settings"] = tab.Settings.DeepClone()
                });
            }

            _configuration[TabsKey] = tabs;
            _configuration[SelectedTabIdKey] = (PluginTabs.SelectedItem as PluginTabEntry)?.Id;
            var result = _settingsService.Save(_configuration);
            if (result.Status != ResultStatus.Success)
            {
                NotificationService.Notifications.Raise($"Failed to save plugin settings: {result.Message}",
                    NotificationService.AlertLevel.Error,
                    "STCM Alert", null, false, true);
            }
        }

        private void CloseTab_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button { DataContext: PluginTabEntry { CanClose: true } tab })
            {
                return;
            }

            if (PluginTabs.SelectedItem == tab)
            {
                var index = _tabs.IndexOf(tab);
                PluginTabs.SelectedItem = _tabs[index > 0 ? index - 1 : index + 1];
            }

            _tabs.Remove(tab);
            UpdateCloseButtons();
            SaveConfiguration();
        }

        private void TabName_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount != 2 || sender is not TextBlock { DataContext: PluginTabEntry tab })
            {
                return;
            }

            _dragCandidate = null;
            tab.BeginRename();
            e.Handled = true;
        }

        private void RenameTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox { IsVisible: true, DataContext: PluginTabEntry { IsEditing: true } } textBox)
            {
                textBox.Focus();
                textBox.SelectAll();
            }
        }

        private void PluginTabs_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is not DependencyObject source ||
                FindVisualAncestor<Button>(source) is not null ||
                FindVisualAncestor<TextBox>(source) is not null)
            {
                return;
            }

            if (FindVisualAncestor<TabItem>(source) is { DataContext: PluginTabEntry { IsAddTab: false } tab })
            {
                _dragStartPoint = e.GetPosition(PluginTabs);
                _dragCandidate = tab;
                _isDraggingTabs = false;
            }
        }

        private void PluginTabs_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isDraggingTabs)
            {
                SaveConfiguration();
            }

            _dragCandidate = null;
            _isDraggingTabs = false;
        }

        private void PluginTabs_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed ||
                _dragCandidate is not { IsEditing: false } dragged ||
                (Math.Abs(e.GetPosition(PluginTabs).X - _dragStartPoint.X) < SystemParameters.MinimumHorizontalDragDistance &&
                 Math.Abs(e.GetPosition(PluginTabs).Y - _dragStartPoint.Y) < SystemParameters.MinimumVerticalDragDistance))
            {
                return;
            }

            _isDraggingTabs = true;
            var position = e.GetPosition(PluginTabs);
            var tabItem = FindVisualAncestor<TabItem>(PluginTabs.InputHitTest(position) as DependencyObject);
            if (tabItem?.DataContext is not PluginTabEntry { IsAddTab: false } target)
            {
                return;
            }

            var oldIndex = _tabs.IndexOf(dragged);
            var targetIndex = _tabs.IndexOf(target);
            if (oldIndex < 0 || targetIndex < 0)
            {
                return;
            }

            var dropAfter = e.GetPosition(tabItem).X >= tabItem.ActualWidth / 2;
            var newIndex = targetIndex + (dropAfter ? 1 : 0);
            if (oldIndex < newIndex)
            {
                newIndex--;
            }

            var lastUserTab = _tabs.Count(item => !item.IsAddTab) - 1;
            newIndex = Math.Clamp(newIndex, 0, lastUserTab);
            if (oldIndex != newIndex)
            {
                _tabs.Move(oldIndex, newIndex);
            }
        }

        private void PluginTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isInitializing || e.OriginalSource != PluginTabs ||
                PluginTabs.SelectedItem is not PluginTabEntry selectedTab)
            {
                return;
            }

            if (selectedTab.IsAddTab)
            {
                var newTab = CreateTab();
                _tabs.Insert(_tabs.Count - 1, newTab);
                UpdateCloseButtons();
                PluginTabs.SelectedItem = newTab;
                EnsureTabView(newTab);
                SaveConfiguration();
                return;
            }

            EnsureTabView(selectedTab);
            SaveConfiguration();
        }

        private static T? FindVisualAncestor<T>(DependencyObject? element) where T : DependencyObject
        {
            while (element is not null and not T)
            {
                element = VisualTreeHelper.GetParent(element);
            }

            return element as T;
        }

        private void RenameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is PluginTabEntry tab && tab.CommitRename())
            {
                SaveConfiguration();
            }
        }

        private void RenameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is not PluginTabEntry tab)
            {
                return;
            }

            if (e.Key == Key.Enter)
            {
                if (tab.CommitRename())
                {
                    SaveConfiguration();
                }

                Keyboard.ClearFocus();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                tab.CancelRename();
                Keyboard.ClearFocus();
                e.Handled = true;
            }
        }
    }
}
