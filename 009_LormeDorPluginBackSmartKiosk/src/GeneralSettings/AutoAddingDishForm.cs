/*
 * Edits one automatic-addition rule: a product added in a given amount, optionally in a chosen
 * size, either for the whole order or for one chosen dish. Load reads every product from
 * EntityManager and fills the two dish combos with display strings keyed by a running number. It
 * maps that number back to a product id in products and pre-selects the values of the rule being
 * edited. Picking a dish to add rebuilds the size list, and picking a type shows or hides the dish
 * controls. Save validates the inputs, updates or appends the rule in
 * GeneralSettingsControl.GeneralSettings.AutoAddingDishes, saves the settings and closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SST.Data.Menu;
using Resto.Data;
using Resto.Framework.Data;
using LormeDor.Plugin.Back.SmartKiosk.Properties;
using Resto.Framework.UI.Common;
using Newtonsoft.Json;
using System.Globalization;

namespace LormeDor.Plugin.Back.SmartKiosk.GeneralSettings
{
	public partial class AutoAddingDishForm : Form
    {
        /// <summary>
        /// The rule being edited, or null when the form creates a new one; Save changes the entry
        /// in the settings list that has the same Id.
        /// </summary>
        private readonly SKAutoAddingDish _autoAddingDish;
        /// <summary>
        /// Maps each display string to its running key for the dish-to-add combo, with the blank
        /// entry at key 0; productsForComboBox2 holds the same entries for the dish combo.
        /// </summary>
        private Dictionary<string, int> productsForComboBox = new Dictionary<string, int>();
        private Dictionary<string, int> productsForComboBox2 = new Dictionary<string, int>();
        /// <summary>
        /// Maps each running key to a product id; the code treats a combo's SelectedIndex as this
        /// key, so selecting index 3 reads products[3].
        /// </summary>
        private Dictionary<int, Guid> products = new Dictionary<int, Guid>();
        /// <summary>
        /// Holds every product, deleted ones included; Save and the size handler look the selected
        /// product up here by id.
        /// </summary>
        private List<Product> allProducts;
        /// <summary>
        /// One-shot flag: when it is set, the next dish-to-add selection change only clears it and
        /// leaves the size list as it is.
        /// </summary>
        private bool isNotChangeSize = false;
        /// <summary>
        /// Pass an existing rule to edit it; the default null opens the form for a new rule.
        /// </summary>
        public AutoAddingDishForm(SKAutoAddingDish autoAddingDish = null)
		{
			this._autoAddingDish = autoAddingDish;
			this.InitializeComponent();
		}

        private void AutoAddingDishForm_Load(object sender, EventArgs e)
        {
            // Captions come from resources at load time and replace the designer texts; the dish,
            // size and check box controls start hidden and are shown only by the type and dish
            // choices.
            Text = Resources.AutoAddingDishes;
            amountLabel.Text = Resources.Amount;
            dishLabel.Text = Resources.Dish;
            dishLabel.Hide();
            dishToAddLabel.Text = Resources.DishToAdd;
            typeLabel.Text = Resources.Type;
            saveButton.Text = Resources.Save;
            ForEveryDishcheckBox.Text = Resources.ForEveryDish;
            ForEveryDishcheckBox.Hide();
            sizeLabel.Text = Resources.Size;
            sizeComboBox.Hide();
            allProducts = EntityManager.INSTANCE.GetAll<Product>().ToList();
            // Key 0 is the blank entry that every validation treats as nothing chosen, so real
            // products start at key 1.
            productsForComboBox.Add(string.Empty, 0);
            productsForComboBox2.Add(string.Empty, 0);
            int ikey = 1;
            int indexFordishToAdd = 0;
            Product dishToAddProduct = null;
            int indexFordish = 0;
            foreach (Product product in allProducts.Where(x => !x.Deleted))
            {
                var productString = $"{product.NameLocal} ({product.Type}). {Resources.Num} {product.Num}";
                // A product whose display string repeats an earlier one is left out, and ikey
                // grows only for added entries, so keys stay dense and match combo positions.
                if (!productsForComboBox.ContainsKey(productString))
                {
                    if (_autoAddingDish != null)
                    {
                        // These indices stay 0, the blank entry, when the rule's product is
                        // deleted or its string duplicated an earlier product.
                        if (_autoAddingDish.DishId != null)
                            if (_autoAddingDish.DishId == product.Id)
                                indexFordish = ikey;

                        if (_autoAddingDish.AddingDishId == product.Id)
                        {
                            dishToAddProduct = product;
                            indexFordishToAdd = ikey;
                        }
                    }

                    productsForComboBox.Add(productString, ikey);
                    productsForComboBox2.Add(productString, ikey);
                    products.Add(ikey, product.Id);
                    ikey++;
                }
            }
            dishToAddComboBox.DataSource = new BindingSource(productsForComboBox, null);
            dishToAddComboBox.DisplayMember = "Key";
            dishToAddComboBox.ValueMember = "Value";

            dishToAddComboBox.DropDownStyle = ComboBoxStyle.DropDown;
            dishToAddComboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            dishToAddComboBox.AutoCompleteSource = AutoCompleteSource.ListItems;

            dishComboBox.DataSource = new BindingSource(productsForComboBox2, null);
            dishComboBox.DisplayMember = "Key";
            dishComboBox.ValueMember = "Value";

            dishComboBox.DropDownStyle = ComboBoxStyle.DropDown;
            dishComboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            dishComboBox.AutoCompleteSource = AutoCompleteSource.ListItems;
            dishComboBox.Hide();

            // Save casts the selected index to AutoAddingDishType and index 2 is handled as
            // ForDish, so the order of these entries is what ties the combo to the enum.
            var typeOfDish = new Dictionary<string, int>();
            typeOfDish.Add("", 0);
            typeOfDish.Add(Resources.ForTheWholeOrder, 1);
            typeOfDish.Add(Resources.ForDish, 2);
            typeComboBox.DataSource = new BindingSource(typeOfDish, null);
            typeComboBox.DisplayMember = "Key";
            typeComboBox.ValueMember = "Value";

            if (_autoAddingDish != null)
            {
                // Must run while isNotChangeSize is still set: if the index changes, the handler
                // clears the flag and skips rebuilding sizes. The flag is set only when the index
                // will change, so it is not left set for the next change.
                isNotChangeSize = indexFordishToAdd != 0;
                dishToAddComboBox.SelectedIndex = indexFordishToAdd;
                amountTextBox.Text = _autoAddingDish.Amount.ToString();
                typeComboBox.SelectedIndex = (int)_autoAddingDish.Type;
                // Only a product with more than one size gets a size picker; otherwise
                // sizeComboBox stays hidden and Save stores no size.
                if ((dishToAddProduct != null) && (dishToAddProduct.ProductSizes != null) && (dishToAddProduct.ProductSizes.Count() > 1))
                {
                    isNotChangeSize = false;
                    var sizes = new Dictionary<string, Guid>();
                    int selectedSizeIndex = 0;
                    ikey = 0;

                    // ikey counts every size, but duplicate names are dropped from the list, so
                    // after a duplicate name selectedSizeIndex can point past the intended entry.
                    foreach (var size in dishToAddProduct.ProductSizes)
                    {
                        if (size.Id == _autoAddingDish.AddingDishSizeId)
                            selectedSizeIndex = ikey;
                        ikey++;
                        if (!sizes.ContainsKey(size.NameLocal))
                        {
                            sizes.Add(size.NameLocal, size.Id);
                        }
                    }
                    sizeComboBox.DataSource = new BindingSource(sizes, null);

                    sizeComboBox.DisplayMember = "Key";
                    sizeComboBox.ValueMember = "Value";

                    sizeComboBox.DropDownStyle = ComboBoxStyle.DropDown;
                    sizeComboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                    sizeComboBox.AutoCompleteSource = AutoCompleteSource.ListItems;
                    sizeComboBox.SelectedIndex = selectedSizeIndex;
                    sizeComboBox.Show();
                    sizeLabel.Show();
                }

                // The dish controls are shown here and filled with the stored dish and check box
                // value.
                if (_autoAddingDish.Type ==  AutoAddingDishType.ForDish)
                {
                    dishComboBox.SelectedIndex = indexFordish;
                    ForEveryDishcheckBox.Checked =_autoAddingDish.ForEveryDish.Value;
                    dishLabel.Show();
                    dishComboBox.Show();
                    ForEveryDishcheckBox.Show();
                }
            }
        }

        /// <summary>
        /// Checks the fields in screen order and stops at the first missing one with a message,
        /// leaving the form open; once all checks pass it writes every field of the rule, saves,
        /// and closes whatever the save result.
        /// </summary>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            // Index 0 is the empty entry in every combo, so zero or below means nothing was chosen.
            if (dishToAddComboBox.SelectedIndex <= 0)
            {
                MessageBox.Show(Resources.DishNotSpecified);
                return;
            }
            // The key filter only allows a comma separator, so a comma is read as the decimal
            // separator in any culture; text that does not parse counts as not specified.
            decimal amount;
            if (string.IsNullOrEmpty(amountTextBox.Text) || !TryParseAmount(amountTextBox.Text, out amount) || amount == decimal.Zero)
            {
                MessageBox.Show(Resources.AmountNotSpecified);
                return;
            }

            if (typeComboBox.SelectedIndex == 0)
            {
                MessageBox.Show(Resources.TypeNotSpecified);
                return;
            }

            // A for-dish rule needs a target dish; the type handler resets the dish combo to the
            // blank entry for every other type.
            if ((typeComboBox.SelectedIndex == 2) && (dishComboBox.SelectedIndex == 0))
            {
                MessageBox.Show(Resources.DishNotSpecified);
                return;
            }

            // A new rule gets one more than the highest Id in use, or 1 for an empty list: Ids 1
            // and 4 give 5, and the gap is not filled.
            int maxIndex = GeneralSettingsControl.GeneralSettings.AutoAddingDishes.Count > 0 ?
                GeneralSettingsControl.GeneralSettings.AutoAddingDishes.Max(x => x.Id) + 1 : 1;

            SKAutoAddingDish autoAddingDish;
            if (_autoAddingDish != null)
            {
                // An edit changes the entry already in the settings list, so nothing is added and
                // its position is kept.
                autoAddingDish =
                    GeneralSettingsControl.GeneralSettings.AutoAddingDishes.First(x => x.Id == _autoAddingDish.Id);                
            }
            else
            {
                autoAddingDish = new SKAutoAddingDish();
                autoAddingDish.Id = maxIndex;
                // The new rule goes into the list before its fields are set; the lines below fill
                // in that same object.
                GeneralSettingsControl.GeneralSettings.AutoAddingDishes.Add(autoAddingDish);
            }

            autoAddingDish.AddingDishId = products[dishToAddComboBox.SelectedIndex];
            var addingProduct = allProducts.FirstOrDefault(x => x.Id == autoAddingDish.AddingDishId);

            if ((addingProduct != null) && (addingProduct.ProductSizes != null) && (addingProduct.ProductSizes.Count() > 1))
            {
                // SelectedValue is the size Guid bound through ValueMember, and parsing its string
                // gives that Guid back.
                autoAddingDish.AddingDishSizeId = Guid.Parse(sizeComboBox.SelectedValue.ToString());
            }
            else
            {
                autoAddingDish.AddingDishSizeId = null;
            }

            // DishId and ForEveryDish are either both set or both null, depending on whether a
            // dish is chosen.
            if (dishComboBox.SelectedIndex != 0)
            {
                autoAddingDish.DishId = products[dishComboBox.SelectedIndex];
                autoAddingDish.ForEveryDish = ForEveryDishcheckBox.Checked;
            }
            else
            {
                autoAddingDish.DishId = null;
                autoAddingDish.ForEveryDish = null;
            }
            autoAddingDish.Type = (AutoAddingDishType)typeComboBox.SelectedIndex;
            autoAddingDish.Amount = amount;

            // The rule is already changed in memory at this point; a failed save only shows a
            // message, and the form still closes.
            try
            {
                if (!GeneralSettingsControl.SaveSettings())
                    MessageBox.Show(Resources.ErrorSavingSettings);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Resources.ErrorSavingSettings + ": " + ex.Message);
            }
            Close();
        }

        /// <summary>
        /// Lets through digits, control keys such as Backspace, and a single comma; the default
        /// text 0,000 already holds a comma, so another one is refused until that one is deleted.
        /// </summary>
        private void amountTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == ',')
            {
                if (amountTextBox.Text.Contains(","))
                {
                    e.Handled = true;
                    return;
                }
            }
            else if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Parses the amount, reading a comma as the decimal separator in any culture.
        /// </summary>
        private static bool TryParseAmount(string text, out decimal amount)
        {
            var culture = CultureInfo.CurrentCulture;
            // With a period as the culture's separator, 1,5 becomes 1.5 and parses to 1.5; where
            // the separator is already a comma the text is unchanged. Thousands grouping is turned
            // off, so the separator can only be read as the decimal point.
            return decimal.TryParse(text.Replace(",", culture.NumberFormat.NumberDecimalSeparator),
                NumberStyles.Number & ~NumberStyles.AllowThousands, culture, out amount);
        }

        /// <summary>
        /// Index 2 is the for-dish type; any other choice clears the dish and the check box, so
        /// Save stores neither.
        /// </summary>
        private void typeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (typeComboBox.SelectedIndex == 2)
            {
                dishLabel.Show();
                dishComboBox.Show();
                ForEveryDishcheckBox.Show();
            }
            else
            {
                dishComboBox.SelectedIndex = 0;
                dishLabel.Hide();
                dishComboBox.Hide();
                ForEveryDishcheckBox.Checked = false;
                ForEveryDishcheckBox.Hide();
            }
        }

        /// <summary>
        /// Rebuilds the size list for the newly chosen product; the blank entry and products with
        /// at most one size hide the size controls.
        /// </summary>
        private void dishToAddComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (isNotChangeSize)
            {
                isNotChangeSize = false;
                return;
            }

            if (dishToAddComboBox.SelectedIndex == 0)
            {
                sizeComboBox.Hide();
                sizeLabel.Hide();
                return;
            }

            sizeComboBox.Show();
            sizeLabel.Show();
            // The selected index is the products key, as filled in Load.
            Guid productId = products[dishToAddComboBox.SelectedIndex];
            Product product = allProducts.FirstOrDefault(x => x.Id == productId);

            if ((product != null) && (product.ProductSizes != null) && (product.ProductSizes.Count() > 1))
            {
                try
                {
                    var sizes = new Dictionary<string, Guid>();
                    foreach (var size in product.ProductSizes)
                    {
                        // A repeated size name keeps only its first size, as in Load.
                        if (!sizes.ContainsKey(size.NameLocal))
                        {
                            sizes.Add(size.NameLocal, size.Id);
                        }
                    }
                    sizeComboBox.DataSource = new BindingSource(sizes, null);

                    sizeComboBox.DisplayMember = "Key";
                    sizeComboBox.ValueMember = "Value";

                    sizeComboBox.DropDownStyle = ComboBoxStyle.DropDown;
                    sizeComboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                    sizeComboBox.AutoCompleteSource = AutoCompleteSource.ListItems;
                }
                catch(Exception)
                {
                    sizeComboBox.Hide();
                    sizeLabel.Hide();
                } 
            }
            else
            {
                sizeComboBox.Hide();
                sizeLabel.Hide();
            }
        }
    }
}
