/*
 * Shows a list of dish categories and lets the user add, rename or delete them through the
 * application-wide PersistenceManager. On first load it fills the list box and switches to new
 * mode. Selecting an item loads it into the form and switches to update mode, and setAccessMode
 * reflects the current mode in the radio buttons, labels, delete area and New button. Saving and
 * deleting run inside a transaction and first check either name uniqueness or use by dish
 * calculations. They then reload the list and tell the application that dish category master data
 * changed, and a success is shown in a status panel that fades out and hides itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using DorraVexBusinessObjects.Persistence;
using DorraVexBusinessObjects.Domain;

using DorraVex.UIControls;

namespace DorraVex.Screens
{
	/// <summary>
	/// Interaction logic for PropertiesDishCategories.xaml
	/// </summary>
	public partial class PropertiesDishCategories : UserControl
	{
		/// <summary>
		/// Access mode values kept in currentAccessMode: NEW is 0 and UPDATE is 1. UNDEFINED (-1)
		/// is the starting value until the Loaded handler sets NEW.
		/// </summary>
		private int ACCESS_MODE_UNDEFINED = -1;
		private int ACCESS_MODE_UPDATE = 1;
		private int ACCESS_MODE_NEW = 0;

		private int currentAccessMode = -1;

		/// <summary>
		/// WPF can raise Loaded more than once, for example when the control is re-added to the
		/// visual tree, so this flag makes the list binding and mode setup happen only the first
		/// time.
		/// </summary>
		private bool layoutIsUpToDate = false;

		public PropertiesDishCategories()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Binds the list box to all categories, showing Name and using Id as SelectedValue, which
		/// the selection handler casts to int.
		/// </summary>
		private void initializeDishCategories(DorraVexBusinessObjects.Persistence.PersistenceManager pm)
		{
			DishMasterDataManager masterDataMgr = pm.GetDishMasterDataManager();

			// Load the master data for the ListBox
			ICollection<DishCategory> dishCategories = masterDataMgr.GetAllDishCatagories();
			this.EntitiesListBox.ItemsSource = dishCategories;
			this.EntitiesListBox.DisplayMemberPath = "Name";
			this.EntitiesListBox.SelectedValuePath = "Id";
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (!this.layoutIsUpToDate)
			{
				// Application properties
				DorraVexApplication app = ((DorraVexApplication) Application.Current);
				PersistenceManager pm = app.PersistenceManager;

				this.initializeDishCategories(pm);

				this.setAccessMode(this.ACCESS_MODE_NEW);

				layoutIsUpToDate = true;
			}
		}

		/// <summary>
		/// SelectedValue is null when the selection is cleared, for example by UnselectAll in
		/// setAccessMode(NEW), and in that case the form is left unchanged.
		/// </summary>
		private void EntitiesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			PersistenceManager pm = ((DorraVexApplication) Application.Current).PersistenceManager;

			if (this.EntitiesListBox.SelectedValue != null)
			{
				this.setAccessMode(this.ACCESS_MODE_UPDATE);
				// The entity is read again from persistence by its Id instead of being taken from
				// the bound list item.
				DishCategory dish_category = (DishCategory)pm.Get(typeof(DishCategory), (int)this.EntitiesListBox.SelectedValue);
				this.fillEntityFormValues(dish_category);
			}
		}

		private void ModeUpdateRadioButton_Checked(object sender, RoutedEventArgs e)
		{
			// The label may not be assigned yet if the event fires while InitializeComponent is
			// still building the element tree.
			if (this.ModeInformationLabel != null)
			{
				String l_content = "In der Liste ändern";
				this.ModeInformationLabel.Content = l_content;
			}
		}

		private void ModeNewRadioButton_Unchecked(object sender, RoutedEventArgs e)
		{
			// Does nothing before the control is loaded, and afterwards only puts the mode back to
			// NEW when no mode has been set yet.
			if (this.IsLoaded)
			{
				if (this.getAccessMode() == ACCESS_MODE_UNDEFINED)
				{
					this.setAccessMode(ACCESS_MODE_NEW);
				}
			}
		}

		private void ModeNewRadioButton_Checked(object sender, RoutedEventArgs e)
		{
			if (this.ModeInformationLabel != null)
			{
				String l_content = "Zur Liste hinzufügen";
				this.ModeInformationLabel.Content = l_content;

				// Emptying the name keeps text shown for an update from being saved as a new
				// entry; IdTextBox keeps its value.
				this.clearEntityFormValues();
			}
		}

		/// <summary>
		/// In NEW mode the category is saved only if no category has that name. In UPDATE mode the
		/// original is loaded by the Id in IdTextBox, renamed, and updated unless a different Id
		/// already holds the name. For example, renaming Id 3 to a name held by Id 3 itself is
		/// accepted, but renaming it to a name held by Id 7 is refused and rolled back.
		/// </summary>
		private void SaveButton_Click(object sender, RoutedEventArgs e)
		{
			if (!this.validateForm())
			{
				return;
			}

			if (this.getAccessMode() == ACCESS_MODE_UNDEFINED)
			{
				MessageBox.Show("Access mode is undefined...");
			}

			bool isUpdate = false;
			bool isNew = false;

			// Application properties
			PersistenceManager pm = ((DorraVexApplication) Application.Current).PersistenceManager;

			try
			{
				DishCategory dish_category = new DishCategory();
				dish_category.Name = this.NameTextBox.Text;

				// The name lookup runs before the transaction starts, and only its result's Id is
				// compared later on.
				DishCategory existingDishCategory = 
					pm.GetDishMasterDataManager().GetDishCategoryByName(dish_category.Name);

				pm.Clear();

				pm.BeginTransaction();

				if (this.getAccessMode() == ACCESS_MODE_NEW)
				{
					if (existingDishCategory == null)
					{
						pm.Save(dish_category);
						isNew = true;
					}
					else
					{
						MessageBox.Show("Es ist bereits eine Speisengruppe mit der "
							+"Bezeichnung '" + dish_category.Name + "' vorhanden.",
							"Warnung",
							MessageBoxButton.OK,
							MessageBoxImage.Warning);
						pm.RollbackTransaction();
						return;
					}
				}
				else if (this.getAccessMode() == ACCESS_MODE_UPDATE)
				{
					// int.Parse throws on empty or non-numeric text; the catch below turns that
					// into a warning and a rollback.
					dish_category.Id = int.Parse(this.IdTextBox.Text);
					DishCategory originalDishCategory = (DishCategory) 
						pm.Get(typeof(DishCategory), dish_category.Id);
	
					// isUpdate is set only when the name really changes, and it decides below
					// whether the list is refreshed.
					if (originalDishCategory.Name != dish_category.Name)
					{
						isUpdate = true;
					}

					originalDishCategory.Name = dish_category.Name;

					pm.Clear();	
	
					if (dish_category.Id > 0)
					{
						if (existingDishCategory == null
							|| existingDishCategory.Id == dish_category.Id)
						{
							pm.Update(originalDishCategory);
							isNew = true;
						}
						else
						{
							MessageBox.Show("Es ist bereits eine andere Speisengruppe mit der "
								+"Bezeichnung '" + dish_category.Name + "' vorhanden. "+
								"Die Änderung könnte nicht durchgeführt werden.",
								"Warnung",
								MessageBoxButton.OK,
								MessageBoxImage.Warning);
							// The transaction is rolled back before this return, and the
							// refresh and notification below are skipped.
							pm.RollbackTransaction();
							return;
						}
					}
					else
					{
						MessageBox.Show("Die Speisengruppe mit der Id '" 
							+ dish_category.Id.ToString() + "' konnte nicht gefunden werden.",
							"Warnung",
							MessageBoxButton.OK,
							MessageBoxImage.Warning);
						return;
					}
				}

				pm.CommitTransaction();

				this.showStatusMessage("Speichern erfolgreich", DorravexStatusMessages.SUCCESS);
			}
			catch (Exception ex)
			{
				pm.RollbackTransaction();
				MessageBox.Show("Beim Speichern ist ein Fehler aufgetreten: "
					+ ex.Message,
					"Warnung",
					MessageBoxButton.OK,
					MessageBoxImage.Warning);
			}

			// Refreshes and notifies after a rename that changed the name, or after a new category
			// was saved in NEW mode. An update that keeps the same name skips both, because isNew
			// alone needs NEW mode.
			if ((isUpdate) || (isNew && this.getAccessMode() == ACCESS_MODE_NEW))
			{
				this.refreshEntitiesList();
				((DorraVex.DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("DishCategories");
			}

			// Only new entries empty the form so the next one can be typed; a renamed item stays
			// in the form.
			if (isNew && this.getAccessMode() == ACCESS_MODE_NEW)
			{
				this.clearEntityFormValues();
			}
		}

		private void NewEntityButton_Click(object sender, RoutedEventArgs e)
		{
			this.setAccessMode(ACCESS_MODE_NEW);
		}

		/// <summary>
		/// Asks for confirmation, loads the category by Id, and refuses to delete it while any dish
		/// calculation uses it. Otherwise it deletes the category and commits.
		/// </summary>
		private void DeleteButton_Click(object sender, RoutedEventArgs e)
		{
			if (IdTextBox.Text == null)
			{
				MessageBox.Show("Es wurde keine Speisengruppe ausgewählt.",
					"Warnung",
					MessageBoxButton.OK,
					MessageBoxImage.Warning);
				return;
			}

			if (MessageBox.Show(
					"Soll die ausgewählte Speisengruppe wirklich gelöscht werden?",
					"Löschen bestätigen",
					MessageBoxButton.YesNo,
					MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				// Get the ID of the currently selected entity
				int selectedDishCategoryId = Int32.Parse(this.IdTextBox.Text);

				// Application properties
				PersistenceManager pm = 
					((DorraVexApplication) Application.Current).PersistenceManager;

				// Start a transaction
				pm.BeginTransaction();

				try
				{
					// Get the currently selected entity and delete it
					DishCategory dc = (DishCategory) pm.Get(typeof(DishCategory), selectedDishCategoryId);

					// Find out whether this dish category is used in a dish calculation
					ICollection<DishCalculation> dish_calculations = 
						pm.GetDishMasterDataManager().GetAllDishCalculations(dc);

					if (dish_calculations != null && dish_calculations.Count > 0)
					{
						String dish_calculation_names = "";
						// With 7 calculations, names are added for i = 0 to 4; at i = 5 an
						// ellipsis is added and the loop stops, while the message still states the
						// full count of 7.
						for (int i = 0; i < dish_calculations.Count; i++)
						{
							if (i < 5)
							{
								dish_calculation_names += "\r\n" + dish_calculations.ElementAt(i).Name;
							}
							else
							{
								dish_calculation_names += "\r\n...";
								break;				
							}
						}

						MessageBox.Show("Die Speisengruppe kann nicht gelöscht werden, "
							+ "da sie von den folgenden "
							+ dish_calculations.Count.ToString()
							+ " Kalkulationen verwendet wird:"
							+ dish_calculation_names,
							"Warnung",
							MessageBoxButton.OK,
							MessageBoxImage.Warning);
						pm.CommitTransaction();
						return;
					}

					pm.Delete(dc);
					pm.CommitTransaction();
					pm.Clear();

					this.showStatusMessage("Löschen erfolgreich", DorravexStatusMessages.SUCCESS);
				}
				catch (Exception e1)
				{
					pm.RollbackTransaction();
					MessageBox.Show("Beim Löschen der Speisengruppe ist ein Fehler aufgetreten: " + e1.Message,
						"Fehler",
						MessageBoxButton.OK,
						MessageBoxImage.Error);
				}

				// Runs after both a successful delete and a caught error, so the form returns to
				// new mode and the list is reloaded from persistence.
				this.setAccessMode(ACCESS_MODE_NEW);

				((DorraVex.DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("DishCategories");
				this.loadEntitiesList();
			}
		}

		/// <summary>
		/// Same binding as initializeDishCategories. Assigning a new ItemsSource replaces the
		/// displayed items with the current query result.
		/// </summary>
		private void loadEntitiesList()
		{
			DishMasterDataManager masterDataMgr = 
				((DorraVexApplication)Application.Current).PersistenceManager.GetDishMasterDataManager();

			ICollection<DishCategory> dish_categories = null;
			dish_categories = masterDataMgr.GetAllDishCatagories();

			this.EntitiesListBox.ItemsSource = dish_categories;
			this.EntitiesListBox.DisplayMemberPath = "Name";
			this.EntitiesListBox.SelectedValuePath = "Id";
		}

		private void refreshEntitiesList()
		{
			this.loadEntitiesList();
		}

		private void clearEntityFormValues()
		{
			this.NameTextBox.Text = "";
		}

		/// <summary>
		/// IdTextBox filled here is the value that Save and Delete later parse.
		/// </summary>
		private void fillEntityFormValues(DishCategory dishCategory)
		{
			this.IdTextBox.Text = dishCategory.Id.ToString();
			this.NameTextBox.Text = dishCategory.Name;
		}

		private Boolean validateForm()
		{
			// Only the exact empty string is rejected; a name made only of spaces passes.
			if (this.NameTextBox.Text == "")
			{
				MessageBox.Show("Bitte geben Sie eine Bezeichnung an.",
					"Warnung",
					MessageBoxButton.OK,
					MessageBoxImage.Warning);
				this.NameTextBox.Focus();
				return false;
			}
			return true;
		}

		private int getAccessMode()
		{
			return currentAccessMode;
		}

		// This method has to be called when loading the entities
		// to ensure the access mode will be set up correctly
		private void setAccessMode(int mode)
		{
			// Setting IsChecked raises the radio button's Checked handler, which updates the mode
			// label and, for NEW, clears the name. UnselectAll raises SelectionChanged with a null
			// value, which the selection handler ignores. Any mode other than NEW or UPDATE,
			// including UNDEFINED, changes nothing.
			if (mode == this.ACCESS_MODE_NEW)
			{
				this.currentAccessMode = this.ACCESS_MODE_NEW;
				this.ModeNewRadioButton.IsChecked = true;
				this.ModeNewRadioButtonLabel.Visibility = Visibility.Visible;
				this.ModeUpdateRadioButtonLabel.Visibility = Visibility.Hidden;
				
				this.DeleteFunctionality.Visibility = Visibility.Hidden;
				this.NewEntityButton.IsEnabled = false;

				this.NameTextBox.Focus();

				this.EntitiesListBox.UnselectAll();
			}
			else if (mode == this.ACCESS_MODE_UPDATE)
			{
				this.currentAccessMode = this.ACCESS_MODE_UPDATE;
				this.ModeUpdateRadioButton.IsChecked = true;
				this.ModeUpdateRadioButtonLabel.Visibility = Visibility.Visible;
				this.ModeNewRadioButtonLabel.Visibility = Visibility.Hidden;
			
				this.DeleteFunctionality.Visibility = Visibility.Visible;
				this.NewEntityButton.IsEnabled = true;
			}
		}

		/// <summary>
		/// The color string is parsed by ColorConverter, so it must be a valid WPF color text such
		/// as DorravexStatusMessages.SUCCESS, or the conversion throws. Each call builds a new
		/// storyboard that animates the panel's Opacity.
		/// </summary>
		private void showStatusMessage(String message, String color)
		{
			this.StatusMessage.Text = message;
			this.StatusPanel.Background = new SolidColorBrush(
				(System.Windows.Media.Color) System.Windows.Media.ColorConverter.ConvertFromString(color));
			this.StatusPanel.Visibility = Visibility.Visible;

			// Define the animation
			System.Windows.Media.Animation.Storyboard storyboard =
				new System.Windows.Media.Animation.Storyboard(); 
			System.Windows.Media.Animation.DoubleAnimation doubleAnimation = 
				DorravexStatusMessages.GetDoubleAnimation();
			storyboard.Children.Add(doubleAnimation);
			System.Windows.Media.Animation.Storyboard.SetTarget(doubleAnimation, this.StatusPanel);
			System.Windows.Media.Animation.Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(UserControl.OpacityProperty));
     
			// Set the event handler to handle Completed event 
			storyboard.Completed += delegate(System.Object o, EventArgs e)
			{
				// Hidden rather than Collapsed keeps the panel's layout space, so the surrounding
				// layout does not move when it disappears.
				this.StatusPanel.Visibility = Visibility.Hidden;
			};  
     
			// Begin animation
			storyboard.Begin();
		}
	}
}
