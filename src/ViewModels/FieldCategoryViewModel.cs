/*
 * Keeps, for six item types, a checkbox list of the fields that count when deciding whether two
 * items are duplicates, and turns the ticked boxes into a saved map from category name to field
 * names. The constructor builds every category's list and ticks the entries found in the default
 * set, then shows Mail. ShowCategory swaps which stored collection the view edits, so ticks land
 * directly in CategoryFields. Save reads all categories, not only the visible one, and rebuilds
 * SelectedDuplicateFields. Reset unticks only the visible category.
 */
using PSTCompress.Core;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace PSTCompress.ViewModels
{
    public class FieldCategoryViewModel : ViewModelBase
    {
        /// <summary>
        /// Stays empty until Save runs, so the default ticks are not reflected here until the user
        /// saves. A category with no ticked field gets no key at all rather than an empty list.
        /// </summary>
        public Dictionary<string, List<string>> SelectedDuplicateFields { get; private set; }
            = new Dictionary<string, List<string>>();

        private string _headerText;

        public string HeaderText
        {
            get => _headerText;
            set
            {
                _headerText = value;
                OnPropertyChanged(nameof(HeaderText));
            }
        }

        /// <summary>
        /// ShowCategory assigns the stored collection itself here, so checkbox changes made through
        /// it are what Save later reads.
        /// </summary>
        public ObservableCollection<FieldItem> CurrentFields
        {
            get => _currentFields;
            set
            {
                _currentFields = value;
                OnPropertyChanged(nameof(CurrentFields));
            }
        }

        /// <summary>
        /// Keyed by category name. ShowCategory and CreateFields match these keys exactly with the
        /// default comparer, so "mail" would not find "Mail".
        /// </summary>
        public Dictionary<string, ObservableCollection<FieldItem>> CategoryFields { get; }

        public RelayCommand SaveCommand { get; }
        public RelayCommand ResetCommand { get; }

        /// <summary>
        /// Field initializers run before the constructor body, so this set is ready when
        /// CreateFields reads it. A name here has an effect only if it also appears in that
        /// category's list in the constructor; otherwise it is simply never ticked.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> DefaultSelectedFields =
            new Dictionary<string, HashSet<string>>
            {
                ["Mail"] = new HashSet<string>
                {
                    "Subject",
                    "Mail Body"
                },

                ["Contact"] = new HashSet<string>
                {
                    "Full Name",
                    "Email Address",
                    "Mobile Number"
                },

                ["Calendar"] = new HashSet<string>
                {
                    "Subject",
                    "Start Date",
                    "End Date"
                },

                ["Task"] = new HashSet<string>
                {
                    "Subject",
                    "Start Date",
                    "Due Date"
                },

                ["Notes"] = new HashSet<string>
                {
                    "Body"
                },

                ["Journals"] = new HashSet<string>
                {
                    "Subject",
                    "Start"
                }
            };

        public FieldCategoryViewModel()
        {
            // For example, in Mail, "Subject" and "Mail Body" start ticked and the other eight
            // fields start unticked. The order of each array is the order in which the fields are
            // listed.
            CategoryFields = new Dictionary<string, ObservableCollection<FieldItem>>
            {
                ["Mail"] = CreateFields("Mail", new[]
                {
                    "Subject",
                    "Mail Body",
                    "To",
                    "From",
                    "CC",
                    "BCC",
                    "Attachment",
                    "Sender Name",
                    "Internet Message ID",
                    "Sent Date"
                }),

                ["Contact"] = CreateFields("Contact", new[]
                {
                    "Full Name",
                    "Email Address",
                    "Mobile Number",
                    "Job Title",
                    "Categories",
                    "Company",
                    "Birthday"
                }),

                ["Calendar"] = CreateFields("Calendar", new[]
                {
                    "Subject",
                    "Start Date",
                    "End Date",
                    "Attachment",
                    "Categories",
                    "To",
                    "CC",
                    "BCC",
                    "From",
                    "Location"
                }),

                ["Task"] = CreateFields("Task", new[]
                {
                    "Subject",
                    "Start Date",
                    "Body",
                    "Due Date",
                    "Categories",
                    "Companies",
                    "Status",
                    "Attachment"
                }),

                ["Notes"] = CreateFields("Notes", new[]
                {
                    "Body",
                    "Categories",
                    "Size",
                    "Creation Date"
                }),

                ["Journals"] = CreateFields("Journals", new[]
                {
                    "Subject",
                    "Start",
                    "Attachment",
                    "Company",
                    "Body",
                    "Categories",
                    "Entry Types"
                })
            };

            // Shown first so the view has a header and a list before any category is picked.
            ShowCategory("Mail");

            SaveCommand = new RelayCommand(Save);
            ResetCommand = new RelayCommand(Reset);
        }

        /// <summary>
        /// An unknown category name is ignored, and the header and list stay as they were.
        /// </summary>
        public void ShowCategory(string category)
        {
            if (CategoryFields.ContainsKey(category))
            {
                HeaderText = $"Please Select {category} Fields";
                CurrentFields = CategoryFields[category];
            }
        }

        /// <summary>
        /// A field starts ticked only when the category key exists in DefaultSelectedFields and its
        /// set contains the exact field name.
        /// </summary>
        private ObservableCollection<FieldItem> CreateFields(
            string category,
            params string[] fields)
        {
            return new ObservableCollection<FieldItem>(
                fields.Select(x => new FieldItem
                {
                    Name = x,

                    IsSelected =
                        DefaultSelectedFields.ContainsKey(category) &&
                        DefaultSelectedFields[category].Contains(x)
                }));
        }

        /// <summary>
        /// Clears and refills the map from every category, so an earlier save's entry for a
        /// category that is now fully unticked disappears. For example, with Notes fully unticked,
        /// the map has no "Notes" key after saving. The confirmation box appears whether or not
        /// anything was selected.
        /// </summary>
        private void Save(object obj)
        {
            SelectedDuplicateFields.Clear();

            foreach (var category in CategoryFields)
            {
                var duplicateFields = category.Value
                    .Where(x => x.IsSelected)
                    .Select(x => x.Name)
                    .ToList();

                if (duplicateFields.Any())
                {
                    SelectedDuplicateFields[category.Key] = duplicateFields;
                }
            }

            MessageBox.Show(
                "Duplicate fields saved successfully.",
                PSTCompress.ToolDetails.CToolDetails.ToolName,
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        /// <summary>
        /// Defaults are not restored, and SelectedDuplicateFields keeps the last saved values until
        /// Save runs again.
        /// </summary>
        private void Reset(object obj)
        {
            foreach (var item in CurrentFields)
            {
                item.IsSelected = false;
            }
        }

        private ObservableCollection<FieldItem> _currentFields;
    }
}
