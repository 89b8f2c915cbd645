/*
 * Builds the registry-action parameter controls of a step editor at run time, and keeps the step's
 * stored parameters in step with what the user types. When the command type changes, every child
 * of gridActionParam past the first three is removed. Labels, red required-field asterisks, text
 * boxes, a registry type combo box and an HKU checkbox are then added to suit ADD, LOAD, UNLOAD or
 * DELETEKEY, or DELETEVALUE, and each input is wired to a GotFocus/TextChanged/LostFocus trio.
 * Each trio shares a focus flag field that is set on GotFocus and cleared on LostFocus, so only
 * edits in the focused box reach SetStepActionParams. Input made while the step name box is empty
 * is rejected and focus is sent back to that box. The chosen registry type is kept in the shared
 * registryType field, which the data box's PreviewKeyDown reads to restrict keystrokes and pastes
 * for binary and DWORD data.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using OSOT.Common;
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.Forms.MessageBox;

#endregion

namespace RalmeTec.View.Configuration
{
    /// <summary>
    /// Interaction logic for TemplateManagement.xaml
    /// </summary>
    public partial class TemplateManagement
    {
        /// <summary>
        /// Switch content of params panel when changing the command type
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        #region Show corresponding params when change cmdtype
        private void cmbCmdType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Anything thrown while the panel is rebuilt, such as a failed cast of the sender or
            // its selected item, is caught here and shown in a Windows Forms error box rather than
            // leaving the event handler.
            try
            {
                // The sender is taken to be the command type combo box, whose items are
                // ComboBoxItem instances; the item's Content text picks the layout case below.
                ComboBoxItem item = (ComboBoxItem)((System.Windows.Controls.ComboBox)sender).SelectedItem;


                //Clean all param except command type first
                if (gridActionParam.Children.Count != 3)
                {
                    // The first three children of gridActionParam form the command type row and
                    // are kept. Each pass removes whatever now sits at index 3, so the collection
                    // shrinks until exactly three remain; count is never changed and only names
                    // that fixed index. For example, an ADD panel holds thirteen children, so ten
                    // passes run before the new layout is built.
                    for (int count = 3; gridActionParam.Children.Count != 3;)
                    {
                        gridActionParam.Children.Remove(gridActionParam.Children[count]);
                    }
                }

                // Each case lays out labels in column 0, inputs in column 1 and red asterisks for
                // required fields in column 2, starting at grid row 2. A command text that matches
                // no case leaves only the three kept children.
                switch (item.Content.ToString())
                {
                    case "ADD":
                        {
                            // ADD builds key name, value, type and data rows in grid rows 2 to 5,
                            // plus the HKU checkbox in row 6; only the key name row carries a
                            // required asterisk.
                            Label lblKeyName = new Label();
                            lblKeyName.Name = "lblKeyName";
                            lblKeyName.Content = _keyNameLabelText;
                            lblKeyName.VerticalAlignment = VerticalAlignment.Center;
                            lblKeyName.HorizontalAlignment = HorizontalAlignment.Right;
                            lblKeyName.Margin = new Thickness(0, 0, 3, 0);
                            Grid.SetRow(lblKeyName, 2);
                            Grid.SetColumn(lblKeyName, 0);

                            // The asterisk shares row 2 with the key name but sits in column 2, to
                            // the right of the text box.
                            Label lblStarFlag = new Label();
                            lblStarFlag.Content = "*";
                            lblStarFlag.VerticalAlignment = VerticalAlignment.Center;
                            lblStarFlag.HorizontalAlignment = HorizontalAlignment.Left;
                            lblStarFlag.Margin = new Thickness(0, 0, 3, 0);
                            lblStarFlag.Foreground = System.Windows.Media.Brushes.Red;
                            lblStarFlag.FontSize = 20;
                            Grid.SetRow(lblStarFlag, 2);
                            Grid.SetColumn(lblStarFlag, 2);

                            Label lblValue = new Label();
                            lblValue.Name = "lblValue";
                            lblValue.Content = _valueLabelText;
                            lblValue.VerticalAlignment = VerticalAlignment.Center;
                            lblValue.HorizontalAlignment = HorizontalAlignment.Right;
                            lblValue.Margin = new Thickness(0, 0, 3, 0);
                            Grid.SetRow(lblValue, 3);
                            Grid.SetColumn(lblValue, 0);

                            Label lblType = new Label();
                            lblType.Name = "lblType";
                            lblType.Content = _typeLabelText;
                            lblType.VerticalAlignment = VerticalAlignment.Center;
                            lblType.HorizontalAlignment = HorizontalAlignment.Right;
                            lblType.Margin = new Thickness(0, 0, 3, 0);
                            Grid.SetRow(lblType, 4);
                            Grid.SetColumn(lblType, 0);

                            Label lblData = new Label();
                            lblData.Name = "lblData";
                            lblData.Content = _expectedDataLabelText;
                            lblData.VerticalAlignment = VerticalAlignment.Center;
                            lblData.HorizontalAlignment = HorizontalAlignment.Right;
                            lblData.Margin = new Thickness(0, 0, 3, 0);
                            Grid.SetRow(lblData, 5);
                            Grid.SetColumn(lblData, 0);

                            // The checkbox is added to the grid before the other ADD controls, so
                            // it lands at child index 3, straight after the kept command type row.
                            CheckBox cbSkipForHku = new CheckBox
                            {
                                Content = _skipHkuCheckboxText,
                            };
                            Grid.SetRow(cbSkipForHku, 6);
                            Grid.SetColumn(cbSkipForHku, 1);
                            cbSkipForHku.VerticalAlignment = VerticalAlignment.Center;
                            gridActionParam.Children.Add(cbSkipForHku);
                            cbSkipForHku.Checked += chbSkipForHku_Checked;
                            cbSkipForHku.Unchecked += chbSkipForHku_Unchecked;
                            // In ADD, bSkipForHkuFocus is set and cleared by inline lambdas, while
                            // DELETEVALUE wires the named chbSkipForHku_GotFocus and
                            // chbSkipForHku_LostFocus handlers for the same checkbox.
                            cbSkipForHku.GotFocus += (o, args) => bSkipForHkuFocus = true;
                            cbSkipForHku.LostFocus += (o, args) => bSkipForHkuFocus = false;

                            TextBox txtKeyName = new TextBox();
                            txtKeyName.Name = "txtKeyName";
                            txtKeyName.Height = 25;
                            Grid.SetRow(txtKeyName, 2);
                            Grid.SetColumn(txtKeyName, 1);

                            TextBox txtValue = new TextBox();
                            txtValue.Name = "txtValue";
                            txtValue.Height = 25;
                            Grid.SetRow(txtValue, 3);
                            Grid.SetColumn(txtValue, 1);

                            // The type list starts with an empty item so that no registry type is
                            // chosen at first. The four REG_ texts are the exact strings the data
                            // box's key filter switches on, so changing one here also changes
                            // which filter applies.
                            ComboBox cmbType = new ComboBox();
                            cmbType.Name = "cmbType";
                            cmbType.Height = 23;
                            ComboBoxItem emptyCb = new ComboBoxItem();
                            emptyCb.Content = "";
                            cmbType.Items.Add(emptyCb);

                            ComboBoxItem bi = new ComboBoxItem();
                            bi.Content = "REG_BINARY";
                            cmbType.Items.Add(bi);

                            ComboBoxItem dw = new ComboBoxItem();
                            dw.Content = "REG_DWORD";
                            cmbType.Items.Add(dw);

                            ComboBoxItem sz = new ComboBoxItem();
                            sz.Content = "REG_SZ";
                            cmbType.Items.Add(sz);

                            ComboBoxItem msz = new ComboBoxItem();
                            msz.Content = "REG_MULTI_SZ";
                            cmbType.Items.Add(msz);

                            // The selection change from setting index 0 happens before
                            // cmbTypeRegistry_SelectionChanged is attached below, so it reaches no
                            // handler. registryType is therefore cleared by hand, so that a type
                            // chosen on an earlier ADD panel does not keep filtering the new data
                            // box.
                            cmbType.SelectedIndex = 0;
                            registryType = string.Empty;

                            Grid.SetRow(cmbType, 4);
                            Grid.SetColumn(cmbType, 1);

                            TextBox txtData = new TextBox();
                            txtData.Name = "txtData";
                            txtData.Height = 25;
                            Grid.SetRow(txtData, 5);
                            Grid.SetColumn(txtData, 1);

                            //registry text changed event
                            txtKeyName.GotFocus += txtKeyName_GotFocus;
                            txtKeyName.TextChanged += txtKeyName_TextChanged;
                            txtKeyName.LostFocus += txtKeyName_LostFocus;

                            txtValue.GotFocus += txtValue_GotFocus;
                            txtValue.TextChanged += txtValue_TextChanged;
                            txtValue.LostFocus += txtValue_LostFocus;

                            cmbType.GotFocus += cmbTypeRegistry_GotFocus;
                            cmbType.SelectionChanged += cmbTypeRegistry_SelectionChanged;
                            cmbType.LostFocus += cmbTypeRegistry_LostFocus;

                            txtData.GotFocus += txtData_GotFocus;
                            txtData.TextChanged += txtData_TextChanged;
                            // PreviewKeyDown runs before the key reaches the text box, so setting
                            // Handled in the type filters stops the character from being entered
                            // at all.
                            txtData.PreviewKeyDown += txtData_PreviewKeyDown;
                            txtData.LostFocus += txtData_LostFocus;

                            // These controls are appended after the checkbox; the clearing loop at
                            // the top removes all of them on the next command change, whatever
                            // their order.
                            gridActionParam.Children.Add(lblKeyName);
                            gridActionParam.Children.Add(lblStarFlag);
                            gridActionParam.Children.Add(lblValue);
                            gridActionParam.Children.Add(lblType);
                            gridActionParam.Children.Add(lblData);
                            gridActionParam.Children.Add(txtKeyName);
                            gridActionParam.Children.Add(txtValue);
                            gridActionParam.Children.Add(cmbType);
                            gridActionParam.Children.Add(txtData);
                            break;
                        }

                    // LOAD needs a key name and a file name, both marked required in rows 2 and 3;
                    // it builds no type, data or HKU controls, and its file label uses literal
                    // text instead of a text field.
                    case "LOAD":
                        {
                            Label lblKeyName = new Label();
                            lblKeyName.Name = "lblKeyName";
                            lblKeyName.Content = _keyNameLabelText;
                            lblKeyName.VerticalAlignment = VerticalAlignment.Center;
                            lblKeyName.HorizontalAlignment = HorizontalAlignment.Right;
                            lblKeyName.Margin = new Thickness(0, 0, 3, 0);
                            Grid.SetRow(lblKeyName, 2);
                            Grid.SetColumn(lblKeyName, 0);

                            Label lblFlagForName = new Label();
                            lblFlagForName.Content = "*";
                            lblFlagForName.VerticalAlignment = VerticalAlignment.Center;
                            lblFlagForName.HorizontalAlignment = HorizontalAlignment.Left;
                            lblFlagForName.Margin = new Thickness(0, 0, 3, 0);
                            lblFlagForName.Foreground = System.Windows.Media.Brushes.Red;
                            lblFlagForName.FontSize = 20;
                            Grid.SetRow(lblFlagForName, 2);
                            Grid.SetColumn(lblFlagForName, 2);

                            Label lblFileName = new Label();
                            lblFileName.Name = "lblFileName";
                            lblFileName.Content = "File Name: ";
                            lblFileName.VerticalAlignment = VerticalAlignment.Center;
                            lblFileName.HorizontalAlignment = HorizontalAlignment.Right;
                            lblFileName.Margin = new Thickness(0, 0, 3, 0);
                            Grid.SetRow(lblFileName, 3);
                            Grid.SetColumn(lblFileName, 0);

                            Label lblFlagForFile = new Label();
                            lblFlagForFile.Content = "*";
                            lblFlagForFile.VerticalAlignment = VerticalAlignment.Center;
                            lblFlagForFile.HorizontalAlignment = HorizontalAlignment.Left;
                            lblFlagForFile.Margin = new Thickness(0, 0, 3, 0);
                            lblFlagForFile.Foreground = System.Windows.Media.Brushes.Red;
                            lblFlagForFile.FontSize = 20;
                            Grid.SetRow(lblFlagForFile, 3);
                            Grid.SetColumn(lblFlagForFile, 2);

                            TextBox txtKeyName = new TextBox();
                            txtKeyName.Name = "txtKeyName";
                            txtKeyName.Height = 25;
                            Grid.SetRow(txtKeyName, 2);
                            Grid.SetColumn(txtKeyName, 1);

                            // The file box feeds the txtFile handlers, which follow the same
                            // focus-flag and step-name checks as the key name box, using
                            // bFileFocus.
                            TextBox txtFile = new TextBox();
                            txtFile.Name = "txtFile";
                            txtFile.Height = 25;
                            Grid.SetRow(txtFile, 3);
                            Grid.SetColumn(txtFile, 1);

                            gridActionParam.Children.Add(lblKeyName);
                            gridActionParam.Children.Add(lblFlagForName);
                            gridActionParam.Children.Add(lblFileName);
                            gridActionParam.Children.Add(lblFlagForFile);
                            gridActionParam.Children.Add(txtKeyName);
                            gridActionParam.Children.Add(txtFile);

                            //registry text changed event
                            txtKeyName.GotFocus += txtKeyName_GotFocus;
                            txtKeyName.TextChanged += txtKeyName_TextChanged;
                            txtKeyName.LostFocus += txtKeyName_LostFocus;

                            txtFile.GotFocus += txtFile_GotFocus;
                            txtFile.TextChanged += txtFile_TextChanged;
                            txtFile.LostFocus += txtFile_LostFocus;
                            break;
                        }
                    // UNLOAD and DELETEKEY share one layout that holds only the required key name
                    // row.
                    case "UNLOAD":
                    case "DELETEKEY":
                        {
                            Label lblKeyName = new Label();
                            lblKeyName.Name = "lblKeyName";
                            lblKeyName.Content = _keyNameLabelText;
                            lblKeyName.VerticalAlignment = VerticalAlignment.Center;
                            lblKeyName.HorizontalAlignment = HorizontalAlignment.Right;
                            lblKeyName.Margin = new Thickness(0, 0, 3, 0);
                            Grid.SetRow(lblKeyName, 2);
                            Grid.SetColumn(lblKeyName, 0);

                            Label lblStarFlag = new Label();
                            lblStarFlag.Content = "*";
                            lblStarFlag.VerticalAlignment = VerticalAlignment.Center;
                            lblStarFlag.HorizontalAlignment = HorizontalAlignment.Left;
                            lblStarFlag.Margin = new Thickness(0, 0, 3, 0);
                            lblStarFlag.Foreground = System.Windows.Media.Brushes.Red;
                            lblStarFlag.FontSize = 20;
                            Grid.SetRow(lblStarFlag, 2);
                            Grid.SetColumn(lblStarFlag, 2);

                            TextBox txtKeyName = new TextBox();
                            txtKeyName.Name = "txtKeyName";
                            txtKeyName.Height = 25;
                            Grid.SetRow(txtKeyName, 2);
                            Grid.SetColumn(txtKeyName, 1);

                            gridActionParam.Children.Add(lblKeyName);
                            gridActionParam.Children.Add(lblStarFlag);
                            gridActionParam.Children.Add(txtKeyName);

                            //registry text changed event
                            txtKeyName.GotFocus += txtKeyName_GotFocus;
                            txtKeyName.TextChanged += txtKeyName_TextChanged;
                            txtKeyName.LostFocus += txtKeyName_LostFocus;

                            break;
                        }
                    // DELETEVALUE puts the HKU checkbox in row 4, not row 6 as in ADD, because it
                    // has no type or data rows.
                    case "DELETEVALUE":
                        {
                            // Unlike ADD, both the key name and the value are marked required
                            // here, and no type combo box or data box is built.
                            Label lblKeyName = new Label();
                            lblKeyName.Name = "lblKeyName";
                            lblKeyName.Content = _keyNameLabelText;
                            lblKeyName.VerticalAlignment = VerticalAlignment.Center;
                            lblKeyName.HorizontalAlignment = HorizontalAlignment.Right;
                            lblKeyName.Margin = new Thickness(0, 0, 3, 0);
                            Grid.SetRow(lblKeyName, 2);
                            Grid.SetColumn(lblKeyName, 0);

                            Label lblFlagForKeyName = new Label();
                            lblFlagForKeyName.Content = "*";
                            lblFlagForKeyName.VerticalAlignment = VerticalAlignment.Center;
                            lblFlagForKeyName.HorizontalAlignment = HorizontalAlignment.Left;
                            lblFlagForKeyName.Margin = new Thickness(0, 0, 3, 0);
                            lblFlagForKeyName.Foreground = System.Windows.Media.Brushes.Red;
                            lblFlagForKeyName.FontSize = 20;
                            Grid.SetRow(lblFlagForKeyName, 2);
                            Grid.SetColumn(lblFlagForKeyName, 2);

                            Label lblValue = new Label();
                            lblValue.Name = "lblValue";
                            lblValue.Content = _valueLabelText;
                            lblValue.VerticalAlignment = VerticalAlignment.Center;
                            lblValue.HorizontalAlignment = HorizontalAlignment.Right;
                            lblValue.Margin = new Thickness(0, 0, 3, 0);
                            Grid.SetRow(lblValue, 3);
                            Grid.SetColumn(lblValue, 0);

                            Label lblFlagForValue = new Label();
                            lblFlagForValue.Content = "*";
                            lblFlagForValue.VerticalAlignment = VerticalAlignment.Center;
                            lblFlagForValue.HorizontalAlignment = HorizontalAlignment.Left;
                            lblFlagForValue.Margin = new Thickness(0, 0, 3, 0);
                            lblFlagForValue.Foreground = System.Windows.Media.Brushes.Red;
                            lblFlagForValue.FontSize = 20;
                            Grid.SetRow(lblFlagForValue, 3);
                            Grid.SetColumn(lblFlagForValue, 2);

                            CheckBox cbSkipForHku = new CheckBox
                            {
                                Content = _skipHkuCheckboxText
                            };
                            Grid.SetRow(cbSkipForHku, 4);
                            Grid.SetColumn(cbSkipForHku, 1);
                            cbSkipForHku.VerticalAlignment = VerticalAlignment.Center;
                            gridActionParam.Children.Add(cbSkipForHku);
                            cbSkipForHku.Checked += chbSkipForHku_Checked;
                            cbSkipForHku.Unchecked += chbSkipForHku_Unchecked;
                            cbSkipForHku.GotFocus += chbSkipForHku_GotFocus;
                            cbSkipForHku.LostFocus += chbSkipForHku_LostFocus;

                            TextBox txtKeyName = new TextBox();
                            txtKeyName.Name = "txtKeyName";
                            txtKeyName.Height = 25;
                            Grid.SetRow(txtKeyName, 2);
                            Grid.SetColumn(txtKeyName, 1);

                            TextBox txtValue = new TextBox();
                            txtValue.Name = "txtValue";
                            txtValue.Height = 25;
                            Grid.SetRow(txtValue, 3);
                            Grid.SetColumn(txtValue, 1);

                            gridActionParam.Children.Add(lblKeyName);
                            gridActionParam.Children.Add(lblFlagForKeyName);
                            gridActionParam.Children.Add(lblValue);
                            gridActionParam.Children.Add(lblFlagForValue);
                            gridActionParam.Children.Add(txtKeyName);
                            gridActionParam.Children.Add(txtValue);

                            //registry text changed event
                            txtKeyName.GotFocus += txtKeyName_GotFocus;
                            txtKeyName.TextChanged += txtKeyName_TextChanged;
                            txtKeyName.LostFocus += txtKeyName_LostFocus;

                            txtValue.GotFocus += txtValue_GotFocus;
                            txtValue.TextChanged += txtValue_TextChanged;
                            txtValue.LostFocus += txtValue_LostFocus;
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // CAction.StrError supplies the caption. The panel can be left partly rebuilt if
                // the exception came after the clearing loop.
                MessageBox.Show(ex.Message,
                    CAction.StrError,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
        }


        #region txtKeyname events

        private void txtKeyName_GotFocus(object sender, RoutedEventArgs e)
        {
            // bKeyNameFocus is read by txtKeyName_TextChanged, which ignores every change while
            // the flag is false.
            bKeyNameFocus = true;
        }

        private void txtKeyName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Both the flag and IsFocused must hold, so text set from code while another control
            // has focus is neither validated nor saved.
            if (bKeyNameFocus)
            {
                var that = (System.Windows.Controls.TextBox)sender;
                if (that.IsFocused)
                {
                    // A step name must exist before any key name is accepted. Typing a first
                    // character with an empty step name shows the error, wipes the box and moves
                    // focus to the step name.
                    if (txtaddStepName.Text.Equals("") && !that.Text.Equals(""))
                    {
                        MessageBox.Show(RalmeTec.Properties.MessageBox.content_please_enter_name, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        // Clearing the text raises TextChanged again while the box is still
                        // focused. On that pass the text is empty, so the first test fails, and
                        // with the step name still empty the save is skipped as well, so no second
                        // message appears.
                        that.Text = "";
                        txtaddStepName.Focus();

                        return;
                    }

                    // Every accepted change calls SetStepActionParams, so the step's parameters
                    // are refreshed on each keystroke rather than when the box is left.
                    if (!txtaddStepName.Text.Equals(""))
                    {
                        SetStepActionParams();
                    }
                }
            }
        }

        private void txtKeyName_LostFocus(object sender, RoutedEventArgs e)
        {
            // With the flag cleared, TextChanged on this box is ignored until it is focused again.
            bKeyNameFocus = false;
        }
        #endregion

        #region txtValue events
        private void txtValue_GotFocus(object sender, RoutedEventArgs e)
        {
            // bValueFocus gates txtValue_TextChanged in the same way bKeyNameFocus gates the key
            // name handler.
            bValueFocus = true;
        }
        private void txtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (bValueFocus)
            {
                // The same rejection and re-entry trace as for the key name applies: after the
                // text is wiped, the second TextChanged pass finds it empty and does nothing.
                var that = (System.Windows.Controls.TextBox)sender;
                if (that.IsFocused)
                {
                    if (txtaddStepName.Text.Equals("") && !that.Text.Equals(""))
                    {
                        MessageBox.Show(RalmeTec.Properties.MessageBox.content_please_enter_name, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        that.Text = "";
                        txtaddStepName.Focus();

                        return;
                    }

                    if (!txtaddStepName.Text.Equals(""))
                    {
                        // When the value is emptied, any label named lblStarFlag in row 4 is
                        // removed and flagAddTypeStar is reset. The parameters are then stored as
                        // for any other edit.
                        if (that.Text.Equals(""))
                        {
                            // The query selects Label children placed in grid row 4. Where is
                            // evaluated lazily, so the row test only runs as the foreach below
                            // walks the children.
                            IEnumerable<Label> lblFlags = gridActionParam.Children
                                                                    .Cast<UIElement>()
                                                                    .OfType<Label>()
                                                                    .Where(c => Grid.GetRow(c) == 4);

                            Label lblFlag = null;

                            if (lblFlags != null)
                            {
                                foreach (Label label in lblFlags)
                                {
                                    // Matching is by the Name property, and the first match ends
                                    // the search.
                                    if (label.Name.Equals("lblStarFlag"))
                                    {
                                        lblFlag = label;
                                        break;
                                    }
                                }
                            }

                            if (lblFlag != null)
                            {
                                // The removal waits until the loop has finished, because changing
                                // Children while the lazy query is still enumerating it would make
                                // the enumeration fail.
                                gridActionParam.Children.Remove(lblFlag);
                            }

                            // flagAddTypeStar is cleared whether or not a label was found, so
                            // emptying the value always leaves it false.
                            flagAddTypeStar = false;
                        }

                        // This call runs for both empty and non-empty values once a step name
                        // exists, so an emptied value is stored too.
                        SetStepActionParams();
                    }
                }
            }
        }

        private void txtValue_LostFocus(object sender, RoutedEventArgs e)
        {
            bValueFocus = false;
        }
        #endregion

        #region cmbType event

        private void cmbTypeRegistry_GotFocus(object sender, RoutedEventArgs e)
        {
            // bTypeRegistryFocus gates cmbTypeRegistry_SelectionChanged, so selections made from
            // code while the combo box is not focused are ignored.
            bTypeRegistryFocus = true;
        }

        private void cmbTypeRegistry_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only selections made while the combo box has focus are handled. The initial
            // SelectedIndex = 0 runs before any focus, so it is ignored; registryType is reset
            // where the combo box is built.
            if (bTypeRegistryFocus)
            {
                // For the empty first item, Content is an empty string. Choosing it with no step
                // name therefore matches neither branch: no warning is shown and nothing is saved.
                System.Windows.Controls.ComboBox cbx = (System.Windows.Controls.ComboBox)sender;
                if (txtaddStepName.Text.Equals("") && !((ComboBoxItem)cbx.SelectedItem).Content.ToString().Equals(""))
                {
                    MessageBox.Show(RalmeTec.Properties.MessageBox.content_please_enter_name, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    // Unlike the text boxes, the selection is not undone after the warning; only
                    // focus moves to the step name box.
                    txtaddStepName.Focus();
                }
                else if (!txtaddStepName.Text.Equals(""))
                {
                    SetStepActionParams();
                }

                // registryType is updated in every case, even after the warning. For example,
                // picking REG_DWORD with no step name shows the message and still makes the data
                // box digit-only. Because this assignment follows SetStepActionParams, that call
                // runs while registryType still holds the previous type.
                ComboBoxItem cbi = (ComboBoxItem)cbx.SelectedItem;
                registryType = cbi.Content.ToString();
            }
        }

        private void cmbTypeRegistry_LostFocus(object sender, RoutedEventArgs e)
        {
            // Once focus leaves, later selection changes no longer update registryType or save the
            // step.
            bTypeRegistryFocus = false;
        }
        #endregion

        #region txtData events

        private void txtData_GotFocus(object sender, RoutedEventArgs e)
        {
            // bDataFocus gates both the key filter and txtData_TextChanged.
            bDataFocus = true;
        }

        /// <summary>
        /// Custom validate follow registry type selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtData_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Keys are filtered only while the data box holds the focus flag, so keystrokes are
            // restricted only when typed into it.
            if (bDataFocus)
            {
                // registryType holds the Content text of the type combo box's selected item. An
                // empty type, REG_SZ, REG_MULTI_SZ or any text that matches no case leaves keys
                // unfiltered.
                switch (registryType)
                {
                    case "REG_BINARY":
                        {
                            onlyBinary(e);
                            break;
                        }
                    case "REG_DWORD":
                        {
                            onlyNumber(e);
                            break;
                        }
                    case "REG_SZ":
                        {
                            break;
                        }
                    case "REG_MULTI_SZ":
                        {
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// To make sure just can type number
        /// </summary>
        /// <param name="e"></param>
        private void onlyNumber(System.Windows.Input.KeyEventArgs e)
        {
            // The allowed keys are the top-row digits without Shift, the numpad digits, Backspace,
            // Left and Right. Every other key, including Delete and Tab, is blocked by the final
            // else.
            if ((e.Key >= System.Windows.Input.Key.D0 && e.Key <= System.Windows.Input.Key.D9 && e.KeyboardDevice.Modifiers != ModifierKeys.Shift)
            || (e.Key >= System.Windows.Input.Key.NumPad0 && e.Key <= System.Windows.Input.Key.NumPad9)
            || e.Key == System.Windows.Input.Key.Back || e.Key == System.Windows.Input.Key.Left || e.Key == System.Windows.Input.Key.Right)
            {
                // The range tests rely on D0 to D9 and NumPad0 to NumPad9 being consecutive
                // members of the Key enumeration. Only the exact Shift modifier is excluded, so
                // Shift with a top-row digit is blocked, while Ctrl with a digit passes. Leaving
                // Handled false lets the key reach the text box.
                e.Handled = false;
            }
            else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == System.Windows.Input.Key.V)
            {
                // Ctrl+V goes through only when the whole clipboard text is digits. Because the
                // pattern uses *, an empty clipboard text also matches and the paste proceeds. For
                // example, 4096 pastes, while 0x10 shows the warning and is blocked. Only
                // characters are checked here; length and numeric range are not.
                if (!Regex.IsMatch(Clipboard.GetText(), @"^[0-9]*$"))
                {
                    System.Windows.MessageBox.Show(RalmeTec.Properties.MessageBox.content_past_text_must_be_number,
                                                    CAction.StrWarning,
                                                    MessageBoxButton.OK,
                                                    MessageBoxImage.Warning);
                    // Handled stops the paste key, so nothing from the clipboard is inserted.
                    e.Handled = true;
                }
                else
                {
                    e.Handled = false;
                }
            }
            else
            {
                // Letters, symbols, Delete, Tab and Ctrl shortcuts on letters other than V, such
                // as Ctrl+C or Ctrl+A, all end here and are swallowed.
                e.Handled = true;
            }
        }

        /// <summary>
        /// To make sure just can type binary digits
        /// </summary>
        /// <param name="e"></param>
        private void onlyBinary(System.Windows.Input.KeyEventArgs e)
        {
            // The allowed keys are 0 and 1 from either the top row (without Shift) or the numpad,
            // plus Backspace, Left and Right.
            if (e.Key == System.Windows.Input.Key.NumPad0 || e.Key == System.Windows.Input.Key.NumPad1
            || ((e.Key == System.Windows.Input.Key.D0 || e.Key == System.Windows.Input.Key.D1) && e.KeyboardDevice.Modifiers != ModifierKeys.Shift)
            || e.Key == System.Windows.Input.Key.Back || e.Key == System.Windows.Input.Key.Left || e.Key == System.Windows.Input.Key.Right)
            {
                // Digits 2 to 9 from either keyboard row fall to the final else, so the box only
                // ever receives 0 and 1 from typing.
                e.Handled = false;
            }
            else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == System.Windows.Input.Key.V)
            {
                // The pattern allows the same two digits the key test lets through. For example,
                // 1010 pastes, while 102 shows the binary warning and is blocked; an empty
                // clipboard text matches and the paste proceeds.
                if (!Regex.IsMatch(Clipboard.GetText(), @"^[0-1]*$"))
                {
                    System.Windows.MessageBox.Show(RalmeTec.Properties.MessageBox.content_past_text_must_be_binary,
                                                    CAction.StrWarning,
                                                    MessageBoxButton.OK,
                                                    MessageBoxImage.Warning);
                    e.Handled = true;
                }
                else
                {
                    e.Handled = false;
                }
            }
            else
            {
                // Any other key, including Shift with 0 or 1 and letter shortcuts other than
                // Ctrl+V, is swallowed here.
                e.Handled = true;
            }
        }

        private void txtData_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (bDataFocus)
            {
                // Text that passed the key filter arrives here; like the other boxes, it is wiped
                // if no step name exists, and otherwise stored through SetStepActionParams.
                var that = (System.Windows.Controls.TextBox)sender;
                if (that.IsFocused)
                {
                    if (txtaddStepName.Text.Equals("") && !that.Text.Equals(""))
                    {
                        MessageBox.Show(RalmeTec.Properties.MessageBox.content_please_enter_name, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        // The wipe raises TextChanged once more; that pass finds the box empty and
                        // an empty step name, so it neither warns again nor saves.
                        that.Text = "";
                        txtaddStepName.Focus();

                        return;
                    }

                    if (!txtaddStepName.Text.Equals(""))
                    {
                        // Data is saved on each change, so every filtered keystroke or accepted
                        // paste refreshes the step's parameters.
                        SetStepActionParams();
                    }
                }
            }
        }

        private void txtData_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clearing bDataFocus also turns off the key filter until the data box is focused
            // again.
            bDataFocus = false;
        }
        #endregion

        #region txtfile events

        private void txtFile_GotFocus(object sender, RoutedEventArgs e)
        {
            // bFileFocus marks the LOAD file box as being edited and gates txtFile_TextChanged.
            bFileFocus = true;
        }

        private void txtFile_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (bFileFocus)
            {
                var that = (System.Windows.Controls.TextBox)sender;
                if (that.IsFocused)
                {
                    // A file name typed before a step name exists is wiped and focus moves to the
                    // step name box, as for the other inputs.
                    if (txtaddStepName.Text.Equals("") && !that.Text.Equals(""))
                    {
                        MessageBox.Show(RalmeTec.Properties.MessageBox.content_please_enter_name, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        that.Text = "";
                        txtaddStepName.Focus();

                        return;
                    }

                    if (!txtaddStepName.Text.Equals(""))
                    {
                        // With a step name present, each change to the file name is stored at once
                        // through SetStepActionParams.
                        SetStepActionParams();
                    }
                }
            }
        }

        private void txtFile_LostFocus(object sender, RoutedEventArgs e)
        {
            // After focus leaves, changes to the file box are ignored until it is focused again.
            bFileFocus = false;
        }
        #endregion


        #endregion

        /// <summary>
        /// Handles a second type combo box: the selected item's text goes first to
        /// FillActionParamGridWithControl and then to fillParam.
        /// </summary>
        private void cmbType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem item = (ComboBoxItem)((System.Windows.Controls.ComboBox)sender).SelectedItem;

                FillActionParamGridWithControl(item.Content.ToString());
                // fillParam runs only after FillActionParamGridWithControl returns. If the first
                // call throws, fillParam is skipped and the message is shown in the error box
                // below.
                fillParam(item.Content.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                                    CAction.StrError,
                                    System.Windows.Forms.MessageBoxButtons.OK,
                                    System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
    }
}
