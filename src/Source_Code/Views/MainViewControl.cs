/*
 * A WinForms IView: a grid bound to ParameterWrapper rows, above a row of add and delete buttons
 * and a settings table where each setting has its allow-override box. Every setter the presenter
 * uses runs inside Quietly, which raises the shared updating flag so that RaiseModified stays
 * silent, while user edits of boxes, cells and the list reach OnModified. The type choices live in
 * typeOptions, which LoadTypeOptions rebuilds each time DictionariesManager is set, and grid cells
 * hold only their DisplayName. SetupRow rebuilds a row's type and default-value cells after
 * binding and after each type pick. Import, Export and Ctrl+S only raise events for the presenter.
 */
using CMPTEditor.Entities;
using CMPTEditor.Properties;
using CMPTEditor.Source_Code.Entities;
using DXP;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CMPTEditor.Source_Code.Views
{
    /// <summary>
    /// The template editor: the parameter grid, then the vault, lifecycle, revision naming,
    /// component naming and default folder settings, each with its allow-override box. What the
    /// presenter sets raises no OnModified; every edit of the user does.
    /// </summary>
    public class MainViewControl : UserControl, IView
    {
        /// <summary>
        /// Columns are added by hand, so SystemType and the definition fields of ParameterWrapper
        /// are never shown.
        /// </summary>
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AutoGenerateColumns = false, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        /// <summary>
        /// No DataPropertyName: SetupRow fills these cells with the type's DisplayName, and
        /// Grid_CellValueChanged writes a pick back to the parameter.
        /// </summary>
        private readonly DataGridViewComboBoxColumn typeColumn = new DataGridViewComboBoxColumn { HeaderText = "Type" };
        /// <summary>
        /// Kept as a field so SetupRow can find its index and swap its cells between text and combo
        /// cells.
        /// </summary>
        private readonly DataGridViewTextBoxColumn defaultValueColumn = new DataGridViewTextBoxColumn { HeaderText = "Default value", DataPropertyName = nameof(ParameterWrapper.DefaultValue) };
        /// <summary>
        /// Read-only, so only the SelectedVault setter changes it, and that runs quietly.
        /// </summary>
        private readonly TextBox vaultBox = new TextBox { ReadOnly = true };
        /// <summary>
        /// DropDownList lets the user choose only a loaded item, never type one.
        /// </summary>
        private readonly ComboBox lifeCycleBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox revisionNamingBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox componentNamingBox = new TextBox();
        private readonly TextBox defaultFolderBox = new TextBox();
        private readonly CheckBox allowOverrideVaults = new CheckBox();
        private readonly CheckBox allowOverrideLifecycle = new CheckBox();
        private readonly CheckBox allowOverrideRevisionNaming = new CheckBox();
        private readonly CheckBox allowOverrideComponentNaming = new CheckBox();
        private readonly CheckBox allowOverrideDefaultFolder = new CheckBox();

        /// <summary>
        /// What the type picker of an ordinary row offers.
        /// </summary>
        private readonly List<ParamTypeWrapper> typeOptions = new List<ParamTypeWrapper>();
        private BindingList<ParameterWrapper> parameters;
        private DictionariesManager dictionariesManager;
        /// <summary>
        /// True while Quietly runs; RaiseModified and Grid_CellValueChanged check it.
        /// </summary>
        private bool updating;

        public event EventHandler OnSaveShortcut;
        public event EventHandler OnModified;
        public event FileSystemEventHandler OnImport;
        public event FileSystemEventHandler OnExport;

        public MainViewControl()
        {
            grid.Columns.AddRange(
                new DataGridViewTextBoxColumn { HeaderText = "Name", DataPropertyName = nameof(ParameterWrapper.Name) },
                typeColumn,
                defaultValueColumn,
                new DataGridViewTextBoxColumn { HeaderText = "Description", DataPropertyName = nameof(ParameterWrapper.Description) },
                new DataGridViewCheckBoxColumn { HeaderText = "Visible", DataPropertyName = nameof(ParameterWrapper.IsVisible) },
                new DataGridViewCheckBoxColumn { HeaderText = "Read only", DataPropertyName = nameof(ParameterWrapper.IsReadOnly) },
                new DataGridViewCheckBoxColumn { HeaderText = "Required", DataPropertyName = nameof(ParameterWrapper.IsRequired) });
            // Cells that binding does not fill are rebuilt each time the grid finishes binding.
            grid.DataBindingComplete += (sender, e) => SetupRows();
            // Runs before CellValueChanged: it commits combo and check cells at once, so
            // CellValueChanged follows immediately.
            grid.CurrentCellDirtyStateChanged += Grid_CurrentCellDirtyStateChanged;
            grid.CellValueChanged += Grid_CellValueChanged;
            // With no manager yet, this offers only the 14 value types, from Text to Time.
            LoadTypeOptions();
            var addButton = new Button { Text = "Add parameter", AutoSize = true };
            addButton.Click += AddButton_Click;
            var deleteButton = new Button { Text = "Delete parameter", AutoSize = true };
            deleteButton.Click += DeleteButton_Click;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { addButton, deleteButton });

            // Caption, stretched control, check box; each AddSetting call adds exactly three
            // controls, so it fills one row.
            var settings = new TableLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, ColumnCount = 3 };
            settings.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            settings.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            settings.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            AddSetting(settings, "Vault", vaultBox, allowOverrideVaults);
            AddSetting(settings, "Lifecycle definition", lifeCycleBox, allowOverrideLifecycle);
            AddSetting(settings, "Revision naming", revisionNamingBox, allowOverrideRevisionNaming);
            AddSetting(settings, "Component naming", componentNamingBox, allowOverrideComponentNaming);
            AddSetting(settings, "Default folder", defaultFolderBox, allowOverrideDefaultFolder);
            // Controls added later are docked first: the settings take the bottom edge, the
            // buttons go above them and the grid fills what is left.
            Controls.Add(grid);
            Controls.Add(buttons);
            Controls.Add(settings);
        }

        public BindingList<ParameterWrapper> Parameters
        {
            get => parameters;
            // Quietly, because rebinding raises DataBindingComplete and cell changes that are not
            // user edits.
            set => Quietly(() =>
            {
                // The old list is unhooked so that its deletions stop raising OnModified; a null
                // value leaves an empty grid with no handler.
                if (parameters != null) parameters.ListChanged -= Parameters_ListChanged;
                grid.DataSource = parameters = value;
                if (parameters != null) parameters.ListChanged += Parameters_ListChanged;
            });
        }

        /// <summary>
        /// Setting it offers the value types, then the vault's dictionaries where they are
        /// supported and allowed, then the entry that manages them where that is permitted.
        /// </summary>
        public DictionariesManager DictionariesManager
        {
            get => dictionariesManager;
            set
            {
                dictionariesManager = value;
                // This also re-runs SetupRows, so existing rows get the new options.
                LoadTypeOptions();
            }
        }

        /// <summary>
        /// Only stored; nothing in this control reads it.
        /// </summary>
        public IEDMS_Vault CurrentVault { get; set; }

        public string SelectedVault
        {
            get => vaultBox.Text;
            // Quietly, so the TextChanged handler that AddSetting hooked does not take the
            // presenter's value for an edit.
            set => Quietly(() => vaultBox.Text = value);
        }

        public bool AllowOverrideVaults
        {
            get => allowOverrideVaults.Checked;
            set => Quietly(() => allowOverrideVaults.Checked = value);
        }

        public object SelectedLifeCycleDefinition
        {
            get => lifeCycleBox.SelectedItem;
            // The GUID is compared ignoring case against the items already in the box, so
            // LoadLifeCycleDefinitions must come first. A non-string value or an unknown GUID
            // gives null, and Select clears the selection. For example, "ab12" selects the item
            // whose Guid is "AB12".
            set => Quietly(() => Select(lifeCycleBox, lifeCycleBox.Items.Cast<LifeCycleDefinitionItem>().FirstOrDefault(i => SameGuid(i.Guid, value))));
        }

        public bool AllowOverrideLifecycle
        {
            get => allowOverrideLifecycle.Checked;
            set => Quietly(() => allowOverrideLifecycle.Checked = value);
        }

        public object SelectedRevisionNaming
        {
            get => revisionNamingBox.SelectedItem;
            // Matched the same way as the lifecycle, so LoadRevisionNaming must come first.
            set => Quietly(() => Select(revisionNamingBox, revisionNamingBox.Items.Cast<RevisionNamingItem>().FirstOrDefault(i => SameGuid(i.Guid, value))));
        }

        public bool AllowOverrideRevisionNaming
        {
            get => allowOverrideRevisionNaming.Checked;
            set => Quietly(() => allowOverrideRevisionNaming.Checked = value);
        }

        public string SelectedComponentNaming
        {
            get => componentNamingBox.Text;
            set => Quietly(() => componentNamingBox.Text = value);
        }

        public bool AllowOverrideComponentNaming
        {
            get => allowOverrideComponentNaming.Checked;
            set => Quietly(() => allowOverrideComponentNaming.Checked = value);
        }

        public string SelectedDefaultFolder
        {
            get => defaultFolderBox.Text;
            set => Quietly(() => defaultFolderBox.Text = value);
        }

        public bool AllowOverrideDefaultFolder
        {
            get => allowOverrideDefaultFolder.Checked;
            set => Quietly(() => allowOverrideDefaultFolder.Checked = value);
        }

        public void LoadLifeCycleDefinitions(Dictionary<string, string> lifeCycleDefinitions)
        {
            // Keys become the shown Hrid and values the GUID. Fill drops the old items and with
            // them the selection, so the selection must be set again after each load.
            Quietly(() => Fill(lifeCycleBox, lifeCycleDefinitions.Select(d => new LifeCycleDefinitionItem { Hrid = d.Key, Guid = d.Value })));
        }

        public void LoadRevisionNaming(Dictionary<string, string> revisionNamings)
        {
            Quietly(() => Fill(revisionNamingBox, revisionNamings.Select(d => new RevisionNamingItem { Hrid = d.Key, Guid = d.Value })));
        }

        public void ForceSave()
        {
            // Text cells commit only when the cell is left, so the presenter calls this before it
            // reads Parameters.
            grid.EndEdit();
        }

        public void Import(string extension)
        {
            // For "cmpt" the filter is "*.cmpt|*.cmpt;*.CMPT": the shown text, then a lower-case
            // and an upper-case pattern.
            using (var dialog = new OpenFileDialog { Filter = "*." + extension + "|*." + extension + ";*." + extension.ToUpperInvariant() })
            {
                // A cancelled dialog raises nothing.
                if (dialog.ShowDialog() == DialogResult.OK) OnImport?.Invoke(this, FileEventArgs(dialog.FileName));
            }
        }

        public void Export()
        {
            // DefaultExt adds .cmpt to a name typed without an extension.
            using (var dialog = new SaveFileDialog { Filter = "*.cmpt|*.cmpt", DefaultExt = "cmpt" })
            {
                if (dialog.ShowDialog() == DialogResult.OK) OnExport?.Invoke(this, FileEventArgs(dialog.FileName));
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Ctrl+S pressed in any child, even in a cell being edited, reaches this override;
            // returning true ends its handling there. It does not end the grid edit, so that is
            // left to ForceSave.
            if (keyData == (Keys.Control | Keys.S))
            {
                OnSaveShortcut?.Invoke(this, EventArgs.Empty);
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// A receiver needs only the directory and the name; FullPath joins them back together.
        /// </summary>
        private static FileSystemEventArgs FileEventArgs(string fileName) =>
            new FileSystemEventArgs(WatcherChangeTypes.Changed, Path.GetDirectoryName(fileName), Path.GetFileName(fileName));

        /// <summary>
        /// A value that is not a string never matches, but a null value does match an item whose
        /// Guid is null.
        /// </summary>
        private static bool SameGuid(string guid, object value) => string.Equals(guid, value as string, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// IndexOf also gives -1 for an item that is not in the box.
        /// </summary>
        private static void Select(ComboBox box, object item) => box.SelectedIndex = item == null ? -1 : box.Items.IndexOf(item);

        private static void Fill(ComboBox box, IEnumerable<object> items)
        {
            // Cleared first, so a reload replaces the items instead of adding to them.
            box.Items.Clear();
            box.Items.AddRange(items.ToArray());
        }

        private void AddSetting(TableLayoutPanel settings, string caption, Control control, CheckBox allowOverride)
        {
            control.Dock = DockStyle.Fill;
            allowOverride.Text = "Allow override";
            allowOverride.AutoSize = true;
            settings.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
            settings.Controls.Add(control);
            settings.Controls.Add(allowOverride);
            // A combo box reports picks, a text box reports typing and the check box reports
            // ticks, all through RaiseModified, so Quietly silences them.
            if (control is ComboBox box) box.SelectedIndexChanged += RaiseModified;
            else control.TextChanged += RaiseModified;
            allowOverride.CheckedChanged += RaiseModified;
        }

        /// <summary>
        /// Runs a change of the presenter's without raising OnModified.
        /// </summary>
        private void Quietly(Action change)
        {
            // The old value is restored rather than cleared. A nested call, such as the Parameters
            // setter firing SetupRows, would otherwise end the outer quiet run too early.
            var wasUpdating = updating;
            updating = true;
            try
            {
                change();
            }
            finally
            {
                updating = wasUpdating;
            }
        }

        private void RaiseModified(object sender, EventArgs e)
        {
            if (!updating) OnModified?.Invoke(this, EventArgs.Empty);
        }

        private void LoadTypeOptions()
        {
            // The action entry's lambda captures this local, so it manages the dictionaries of the
            // manager that was current when the options were built.
            var manager = dictionariesManager;
            typeOptions.Clear();
            // The range depends on declaration order in ParamType; with no manager the list holds
            // these 14 entries only.
            for (var type = ParamType.Text; type <= ParamType.Time; type++)
            {
                typeOptions.Add(new ParamTypeWrapper(type));
            }
            if (manager != null && manager.IsDictionariesSupportedAndAllowed)
            {
                var dictionaries = manager.GetDictionaryList();
                // A null list counts as empty, so no dictionaries are offered.
                for (int i = 0; i < (dictionaries?.GetCount() ?? 0); i++)
                {
                    typeOptions.Add(new ParamTypeDictionaryWrapper(dictionaries.GetItem(i)));
                }
            }
            if (manager != null && manager.CanManageDictionaries)
            {
                // Last in the list. Grid_CellValueChanged recognises it by its CustomAction rather
                // than by its name.
                typeOptions.Add(new ParamTypeWrapper(Resources.AddNewDictionary, wrapper => manager.ManageDictionaries()));
            }
            // The column list changes only what the column offers; SetupRows then gives each
            // existing row its own list.
            typeColumn.Items.Clear();
            typeColumn.Items.AddRange(TypeOptionNames());
            SetupRows();
        }

        /// <summary>
        /// Cells are matched to options by this name alone, so if two options share a name, a pick
        /// always resolves to the first.
        /// </summary>
        private object[] TypeOptionNames() => typeOptions.Select(o => (object)o.DisplayName).ToArray();

        private void SetupRows()
        {
            // Setting values and replacing cells raise CellValueChanged, which must count neither
            // as an edit nor as a type pick.
            Quietly(() =>
            {
                foreach (DataGridViewRow row in grid.Rows)
                {
                    SetupRow(row);
                }
            });
        }

        /// <summary>
        /// An ordinary row picks its type from the options, a system row keeps its own; a row of a
        /// dictionary that can be edited picks its default value from the dictionary's items.
        /// </summary>
        private void SetupRow(DataGridViewRow row)
        {
            if (!(row.DataBoundItem is ParameterWrapper parameter)) return;

            var typeCell = (DataGridViewComboBoxCell)row.Cells[typeColumn.Index];
            // Each cell keeps its own list: an ordinary row gets every option name, and a system
            // row gets only its own type.
            typeCell.Items.Clear();
            if (parameter.SystemType == SystemType.Default)
            {
                typeCell.Items.AddRange(TypeOptionNames());
            }
            // A combo cell whose value is not in its items fails to show it; an example is a
            // dictionary type that is no longer offered, so its name is added.
            if (!typeCell.Items.Contains(parameter.Type.DisplayName)) typeCell.Items.Add(parameter.Type.DisplayName);
            typeCell.Value = parameter.Type.DisplayName;
            typeCell.ReadOnly = parameter.SystemType != SystemType.Default;

            var dictionary = parameter.Type as ParamTypeDictionaryWrapper;
            if (dictionary != null && dictionary.CanEdit)
            {
                var valueCell = new DataGridViewComboBoxCell();
                valueCell.Items.AddRange(dictionary.DictionaryItems.Cast<object>().ToArray());
                // A null default is treated as empty, and a value not among the dictionary's items
                // is added so that it still shows.
                if (!valueCell.Items.Contains(parameter.DefaultValue ?? string.Empty)) valueCell.Items.Add(parameter.DefaultValue ?? string.Empty);
                row.Cells[defaultValueColumn.Index] = valueCell;
            }
            else if (row.Cells[defaultValueColumn.Index] is DataGridViewComboBoxCell)
            {
                // Once the type is no longer an editable dictionary, the row gets a plain text
                // cell back.
                row.Cells[defaultValueColumn.Index] = new DataGridViewTextBoxCell();
            }
        }

        /// <summary>
        /// Adds a Text parameter and starts editing its name. The grid adds no rows itself, as
        /// Mono's grid fails on a row that the user adds to a bound list.
        /// </summary>
        private void AddButton_Click(object sender, EventArgs e)
        {
            // The list is created through the property, so the grid binds it and its deletions are
            // watched.
            if (parameters == null) Parameters = new BindingList<ParameterWrapper>();
            parameters.Add(new ParameterWrapper());
            // Gives the new row its type choices before editing starts.
            SetupRows();
            // ListChanged reports only deletions, so an addition is reported here.
            RaiseModified(sender, e);
            // Cells[0] is the Name column; BeginEdit(true) selects its text.
            grid.CurrentCell = grid.Rows[grid.Rows.Count - 1].Cells[0];
            grid.BeginEdit(true);
        }

        /// <summary>
        /// A row deleted with the Delete key or the button is an edit; Mono's grid raises no
        /// UserDeletedRow for the key.
        /// </summary>
        private void Parameters_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Additions are reported by AddButton_Click and value edits by Grid_CellValueChanged.
            if (e.ListChangedType == ListChangedType.ItemDeleted) RaiseModified(sender, e);
        }

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            // Nothing happens without a current row; removing from the bound list removes the row
            // and fires ListChanged.
            if (grid.CurrentRow?.DataBoundItem is ParameterWrapper parameter) parameters.Remove(parameter);
        }

        /// <summary>
        /// Picks and ticks take effect at once rather than when the cell is left.
        /// </summary>
        private void Grid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Text cells are left out, so typing stays open until the cell is left or ForceSave
            // runs.
            if (grid.IsCurrentCellDirty && !(grid.CurrentCell is DataGridViewTextBoxCell))
            {
                grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        /// <summary>
        /// A picked type is given to the row's parameter, except the action entry, which runs its
        /// action, keeps the old type and offers the dictionaries anew.
        /// </summary>
        private void Grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Skips header cells, whose row index is -1, and the changes made by the code itself.
            if (updating || e.RowIndex < 0) return;

            var row = grid.Rows[e.RowIndex];
            if (e.ColumnIndex == typeColumn.Index && row.DataBoundItem is ParameterWrapper parameter)
            {
                // No match, as for a system row's value, leaves the type as it was while the row
                // is still rebuilt.
                var option = typeOptions.FirstOrDefault(o => o.DisplayName == row.Cells[e.ColumnIndex].Value as string);
                if (option?.CustomAction != null)
                {
                    // parameter.Type is unchanged, so the SetupRows inside LoadTypeOptions puts
                    // the old type's name back in the cell and no edit is reported.
                    option.PerformCustomAction();
                    LoadTypeOptions();
                    return;
                }
                if (option != null) parameter.Type = option;
                // Quietly, because swapping the default-value cell raises CellValueChanged again.
                Quietly(() => SetupRow(row));
            }
            // Reached for every other column too, such as names, descriptions and ticks.
            RaiseModified(sender, e);
        }
    }
}
