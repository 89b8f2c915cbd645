/*
 * Builds and reacts to the per-target parameter controls of the action area on the Template
 * Management page, and writes each accepted edit back through SetStepActionParams. Choosing a
 * target rebuilds the dynamic children of gridActionParam and attaches handlers to the new boxes.
 * Those handlers share the less and greater bounds and a set of boolean focus flags: GotFocus sets
 * a flag, LostFocus clears it, and the change handlers act only while their flag is set. Changes
 * made while the control lacks focus are therefore ignored. Most handlers refuse an edit and
 * return focus to txtaddStepName while the step name is empty.
 */
using ICSharpCode.AvalonEdit;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalmeTec.Model;
using RalmeTec.Properties;
using OSOT.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Label = System.Windows.Controls.Label;
using TextBox = System.Windows.Controls.TextBox;

namespace RalmeTec.View.Configuration
{
    /// <summary>
    /// Template Management page. It contains Step area and Action area.
    /// </summary>
    public partial class TemplateManagement : Page
    {
        /// <summary>
        /// Rebuilds the parameter rows for the target chosen in the combo box. Rows 1 and 2 of
        /// gridActionParam are refilled, and the bound fields are then driven by the text handlers
        /// below.
        /// </summary>
        private void cmbTarget_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem cmbItem = (ComboBoxItem)((ComboBox)sender).SelectedItem;
                // The first two children of gridActionParam are treated as fixed, and everything
                // added after them by an earlier selection is removed. Removing index 2 repeatedly
                // shifts the next child down into that slot, so the loop ends once only those two
                // children remain.
                if (this.gridActionParam.Children.Count != 2)
                {
                    for (int i = 2; this.gridActionParam.Children.Count != 2;)
                    {
                        this.gridActionParam.Children.Remove(this.gridActionParam.Children[i]);
                    }
                }

                // The item's Content string picks the layout. Any text other than the three cases
                // leaves only the two fixed children. A null selection makes Content throw, and
                // the catch below reports it after the grid has already been cleared.
                string val = cmbItem.Content.ToString();
                switch (val)
                {
                    // Builds a lower bound (">=") in row 1 and an upper bound ("<=") in row 2.
                    // Each row has a caption in column 0 and a 25-high text box in column 1.
                    case "Disk Count":
                        {
                            Label lblGreater = new Label();
                            lblGreater.Name = "lblGreater";
                            lblGreater.Content = ">= ";
                            lblGreater.VerticalAlignment = VerticalAlignment.Center;
                            lblGreater.HorizontalAlignment = HorizontalAlignment.Right;
                            lblGreater.Margin = new Thickness(0, 0, 3, 0);

                            Label lblLess = new Label();
                            lblLess.Name = "lblLess";
                            lblLess.Content = "<= ";
                            lblLess.VerticalAlignment = VerticalAlignment.Center;
                            lblLess.HorizontalAlignment = HorizontalAlignment.Right;
                            lblLess.Margin = new Thickness(0, 0, 3, 0);

                            TextBox txtGreater = new TextBox();
                            txtGreater.Name = "txtGreater";
                            txtGreater.Height = 25;

                            TextBox txtLess = new TextBox();
                            txtLess.Name = "txtLess";
                            txtLess.Height = 25;


                            Grid.SetRow(lblGreater, 1);
                            Grid.SetColumn(lblGreater, 0);

                            Grid.SetRow(lblLess, 2);
                            Grid.SetColumn(lblLess, 0);

                            Grid.SetRow(txtGreater, 1);
                            Grid.SetColumn(txtGreater, 1);

                            Grid.SetRow(txtLess, 2);
                            Grid.SetColumn(txtLess, 1);


                            this.gridActionParam.Children.Add(lblGreater);
                            this.gridActionParam.Children.Add(lblLess);
                            this.gridActionParam.Children.Add(txtGreater);
                            this.gridActionParam.Children.Add(txtLess);


                            // The controls are created fresh on every selection, so these handlers
                            // are attached to new instances rather than to ones already wired. The
                            // PreviewKeyDown handlers pass each key to onlyNumber.
                            txtGreater.GotFocus += new RoutedEventHandler(this.txtGreater_GotFocus);
                            txtGreater.TextChanged += new TextChangedEventHandler(this.txtGreater_TextChanged);
                            txtGreater.LostFocus += new RoutedEventHandler(this.txtGreater_LostFocus);
                            txtGreater.PreviewKeyDown += this.txtGreater_PreviewKeyDown;

                            txtLess.GotFocus += new RoutedEventHandler(this.txtLess_GotFocus);
                            txtLess.TextChanged += new TextChangedEventHandler(this.txtLess_TextChanged);
                            txtLess.LostFocus += new RoutedEventHandler(this.txtLess_LostFocus);
                            txtLess.PreviewKeyDown += this.txtLess_PreviewKeyDown;
                        }
                        break;
                    // Same bound rows as Disk Count, plus a "GB" unit label in column 2 of each
                    // row.
                    case "Disk Space":
                        {
                            Label lblGreater = new Label();
                            lblGreater.Name = "lblGreater";
                            lblGreater.Content = ">= ";
                            lblGreater.VerticalAlignment = VerticalAlignment.Center;
                            lblGreater.HorizontalAlignment = HorizontalAlignment.Right;
                            lblGreater.Margin = new Thickness(0, 0, 3, 0);

                            Label lblLess = new Label();
                            lblLess.Name = "lblLess";
                            lblLess.Content = "<= ";
                            lblLess.VerticalAlignment = VerticalAlignment.Center;
                            lblLess.HorizontalAlignment = HorizontalAlignment.Right;
                            lblLess.Margin = new Thickness(0, 0, 3, 0);

                            TextBox txtGreater = new TextBox();
                            txtGreater.Name = "txtGreater";
                            txtGreater.Height = 25;

                            TextBox txtLess = new TextBox();
                            txtLess.Name = "txtLess";
                            txtLess.Height = 25;

                            Label lbl1 = new Label();
                            lbl1.Name = "lbl1";
                            lbl1.Content = "GB";
                            lbl1.VerticalAlignment = VerticalAlignment.Center;
                            lbl1.HorizontalAlignment = HorizontalAlignment.Right;
                            lbl1.Margin = new Thickness(0, 0, 3, 0);

                            Label lbl2 = new Label();
                            lbl2.Name = "lbl2";
                            lbl2.Content = "GB";
                            lbl2.VerticalAlignment = VerticalAlignment.Center;
                            lbl2.HorizontalAlignment = HorizontalAlignment.Right;
                            lbl2.Margin = new Thickness(0, 0, 3, 0);

                            Grid.SetRow(lblGreater, 1);
                            Grid.SetColumn(lblGreater, 0);

                            Grid.SetRow(lblLess, 2);
                            Grid.SetColumn(lblLess, 0);

                            Grid.SetRow(txtGreater, 1);
                            Grid.SetColumn(txtGreater, 1);

                            Grid.SetRow(txtLess, 2);
                            Grid.SetColumn(txtLess, 1);

                            Grid.SetRow(lbl1, 1);
                            Grid.SetColumn(lbl1, 2);

                            Grid.SetRow(lbl2, 2);
                            Grid.SetColumn(lbl2, 2);

                            this.gridActionParam.Children.Add(lblGreater);
                            this.gridActionParam.Children.Add(lblLess);
                            this.gridActionParam.Children.Add(txtGreater);
                            this.gridActionParam.Children.Add(txtLess);
                            this.gridActionParam.Children.Add(lbl1);
                            this.gridActionParam.Children.Add(lbl2);

                            // Unlike Disk Count, these boxes get no PreviewKeyDown handler, so
                            // their input is checked only by the TryParse in the text handlers.
                            txtGreater.GotFocus += new RoutedEventHandler(this.txtGreater_GotFocus);
                            txtGreater.TextChanged += new TextChangedEventHandler(this.txtGreater_TextChanged);
                            txtGreater.LostFocus += new RoutedEventHandler(this.txtGreater_LostFocus);

                            txtLess.GotFocus += new RoutedEventHandler(this.txtLess_GotFocus);
                            txtLess.TextChanged += new TextChangedEventHandler(this.txtLess_TextChanged);
                            txtLess.LostFocus += new RoutedEventHandler(this.txtLess_LostFocus);
                        }
                        break;
                    // A single required row. The caption is in column 0, the box in column 1, and
                    // a red "*" marker in column 2.
                    case "Installed Program":
                        {
                            Label lblProgramName = new Label();
                            lblProgramName.Name = "lblProgramName";
                            lblProgramName.Content = "Program Name: ";
                            lblProgramName.VerticalAlignment = VerticalAlignment.Center;
                            lblProgramName.HorizontalAlignment = HorizontalAlignment.Right;
                            lblProgramName.Margin = new Thickness(0, 0, 3, 0);

                            Label lblProgramNameStar = new Label();
                            lblProgramNameStar.Content = "*";
                            lblProgramNameStar.VerticalAlignment = VerticalAlignment.Center;
                            lblProgramNameStar.HorizontalAlignment = HorizontalAlignment.Left;
                            lblProgramNameStar.Margin = new Thickness(0, 0, 3, 0);
                            lblProgramNameStar.Foreground = Brushes.Red;
                            lblProgramNameStar.FontSize = 20;

                            TextBox txtProgramName = new TextBox();
                            txtProgramName.Name = "txtProgramName";
                            txtProgramName.Height = 25;


                            Grid.SetRow(lblProgramName, 1);
                            Grid.SetColumn(lblProgramName, 0);

                            Grid.SetRow(lblProgramNameStar, 1);
                            Grid.SetColumn(lblProgramNameStar, 2);

                            Grid.SetRow(txtProgramName, 1);
                            Grid.SetColumn(txtProgramName, 1);


                            this.gridActionParam.Children.Add(lblProgramName);
                            this.gridActionParam.Children.Add(lblProgramNameStar);
                            this.gridActionParam.Children.Add(txtProgramName);


                            // The program-name box reuses the txtKeyName handlers rather than
                            // having its own set.
                            txtProgramName.GotFocus += new RoutedEventHandler(this.txtKeyName_GotFocus);
                            txtProgramName.TextChanged += new TextChangedEventHandler(this.txtKeyName_TextChanged);
                            txtProgramName.LostFocus += new RoutedEventHandler(this.txtKeyName_LostFocus);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception during the rebuild is shown in a Windows Forms error box, using
                // CAction.StrError as the caption.
                System.Windows.Forms.MessageBox.Show(ex.Message, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

        }
        /// <summary>
        /// Only wired for the Disk Count boxes (see cmbTarget_SelectionChanged).
        /// </summary>
        private void txtLess_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            onlyNumber(e);
        }

        private void txtGreater_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            onlyNumber(e);
        }

        /// <summary>
        /// Keeps the upper bound in the less field in step with the box and saves it. It runs only
        /// while bLessFocus is set, so text assigned by code while the box is unfocused does not
        /// overwrite less or trigger a save.
        /// </summary>
        private void txtLess_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (bLessFocus)
            {
                TextBox txtLess = (TextBox)sender;
                // When I changed the parameter. It shows the message box as above. Then I clear the content of the box by manual, It will show the below message. The function can not work normally when click 'Cancel'.
                // So add the condition: when the txtless has foucus.
                if (txtLess.IsFocused)
                {
                    if (!txtLess.Text.Equals(""))
                    {
                        // The Disk Count box filters keys through onlyNumber, but the Disk Space
                        // box attaches no key filter, and pasted text reaches this line
                        // unfiltered. Text that is not a number in the Int64 range is refused, and
                        // clearing it takes the empty branch below on the second pass.
                        if (!Int64.TryParse(txtLess.Text, out less))
                        {
                            System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_past_text_must_be_number, CAction.StrWarning, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                            txtLess.Text = "";
                            return;
                        }
                        // The name check comes after the parse, so less already holds the parsed
                        // number when this branch clears the box.
                        if (txtaddStepName.Text.Equals(""))
                        {
                            System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_please_enter_name, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                            txtLess.Text = "";
                            txtaddStepName.Focus();
                            return;
                        }
                    }
                    else
                    {
                        // An empty box means no upper bound. Int64.MaxValue makes the range check
                        // in txtLess_LostFocus pass for any finite lower bound.
                        less = Int64.MaxValue;
                    }
                    SetStepActionParams();
                }
            }
        }

        /// <summary>
        /// Checks the range when leaving the box: less must be at least greater + 2. For example,
        /// with greater 10, a less of 11 fails (11 &lt;= 11) and 12 passes. An empty lower box
        /// (greater = Int64.MinValue) lets any upper value through.
        /// </summary>
        private void txtLess_LostFocus(object sender, RoutedEventArgs e)
        {
            bLessFocus = false;
            TextBox txtLess = (TextBox)sender;
            if (less <= greater + 1)
            {
                System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_less_cant_more_than_greater, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                // Focus is requested before the text is cleared. If focus comes back,
                // txtLess_GotFocus sets bLessFocus again, and the clear then goes through the
                // empty branch of txtLess_TextChanged, which resets less to Int64.MaxValue and
                // saves.
                txtLess.Focus();
                txtLess.Text = "";
                return;
            }
        }

        private void txtLess_GotFocus(object sender, RoutedEventArgs e)
        {
            bLessFocus = true;
        }

        /// <summary>
        /// Mirror of txtLess_TextChanged for the lower bound held in greater, gated by
        /// bGreaterFocus.
        /// </summary>
        private void txtGreater_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (bGreaterFocus)
            {
                TextBox txtGreater = (TextBox)sender;
                // When I changed the parameter. It shows the message box as above. Then I clear the content of the box by manual, It will show the below message. The function can not work normally when click 'Cancel'.
                // So add the condition: when the txtGreater has foucus.
                if (txtGreater.IsFocused)
                {
                    if (!txtGreater.Text.Equals(""))
                    {
                        // As in txtLess_TextChanged, text that is not a number in the Int64 range
                        // is refused and cleared.
                        if (!Int64.TryParse(txtGreater.Text, out greater))
                        {
                            System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_past_text_must_be_number, CAction.StrWarning, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                            txtGreater.Text = "";
                            return;
                        }
                        if (txtaddStepName.Text.Equals(""))
                        {
                            System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_please_enter_name, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                            txtGreater.Text = "";
                            txtaddStepName.Focus();
                            return;
                        }
                    }
                    else
                    {
                        // An empty box means no lower bound. Int64.MinValue lets any finite upper
                        // bound pass the range check.
                        greater = Int64.MinValue;
                    }
                    SetStepActionParams();
                }
            }
        }

        private void txtGreater_LostFocus(object sender, RoutedEventArgs e)
        {
            bGreaterFocus = false;
            TextBox txtGreater = (TextBox)sender;
            // The same gap of at least 2 as in txtLess_LostFocus, seen from the other side. For
            // example, with less 20, a greater of 19 fails (19 >= 19) and 18 passes.
            if (greater >= less - 1)
            {

                System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_greater_cant_less_than_less, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                txtGreater.Focus();
                txtGreater.Text = "";
                return;
            }
        }

        private void txtGreater_GotFocus(object sender, RoutedEventArgs e)
        {
            bGreaterFocus = true;
        }
        /// <summary>
        /// These four handlers only keep the focus flags that gate chbShowMessage_Checked/Unchecked
        /// and chbSkipForHku_Checked/Unchecked.
        /// </summary>
        private void chbShowMessage_LostFocus(object sender, RoutedEventArgs e)
        {
            bMessageOnlyFocus = false;
        }

        private void chbShowMessage_GotFocus(object sender, RoutedEventArgs e)
        {
            bMessageOnlyFocus = true;
        }

        private void chbSkipForHku_LostFocus(object sender, RoutedEventArgs e)
        {
            bSkipForHkuFocus = false;
        }

        private void chbSkipForHku_GotFocus(object sender, RoutedEventArgs e)
        {
            bSkipForHkuFocus = true;
        }

        /// <summary>
        /// Shows or hides the command row (row 1) of gridActionParam. It only does so when row 1's
        /// label text contains "Command", so for other layouts it does nothing.
        /// </summary>
        private void showCommandRow(bool show)
        {
            // Precondition: row 1 must hold at least one Label, or First throws. When several
            // labels share row 1, only the first in child order is checked.
            Label lbl = ((System.Windows.Controls.Grid)this.FindName("gridActionParam")).Children.Cast<UIElement>().OfType<Label>().Where(c => Grid.GetRow(c) == 1).First();
            if (lbl.Content.ToString().Contains("Command"))
            {
                lbl.Visibility = show ? Visibility.Visible : Visibility.Collapsed;

                // Likewise, a ComboBox must sit in row 1 whenever the label mentions "Command".
                ComboBox cbCommand = ((System.Windows.Controls.Grid)this.FindName("gridActionParam")).Children.Cast<UIElement>().OfType<ComboBox>().Where(c => Grid.GetRow(c) == 1).First();
                cbCommand.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
                if (!show)
                {
                    // Hiding also resets the command choice to the first item, so a hidden row
                    // keeps a known selection.
                    cbCommand.SelectedIndex = 0;
                }

            }
        }

        /// <summary>
        /// Checking the box hides the command row. This happens before the step-name check, so the
        /// row is hidden even when the save is refused.
        /// </summary>
        private void chbShowMessage_Checked(object sender, RoutedEventArgs e)
        {
            if (bMessageOnlyFocus)
            {
                showCommandRow(false);

                if (txtaddStepName.Text.Equals(""))
                {
                    System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_please_enter_name, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    txtaddStepName.Focus();
                    return;
                }
                SetStepActionParams();
            }
        }

        /// <summary>
        /// Unchecking shows the command row again, and saves only when a step name exists.
        /// </summary>
        private void chbShowMessage_Unchecked(object sender, RoutedEventArgs e)
        {
            if (bMessageOnlyFocus)
            {
                showCommandRow(true);

                if (txtaddStepName.Text.Equals(""))
                {
                    System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_please_enter_name, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    txtaddStepName.Focus();
                    return;
                }

                SetStepActionParams();
            }
        }
        /// <summary>
        /// Unlike the show-message box, the skip box saves without checking the step name.
        /// </summary>
        private void chbSkipForHku_Checked(object sender, RoutedEventArgs e)
        {
            if (bSkipForHkuFocus)
            {
                SetStepActionParams();
            }
        }

        private void chbSkipForHku_Unchecked(object sender, RoutedEventArgs e)
        {
            if (bSkipForHkuFocus)
            {
                SetStepActionParams();
            }
        }

        private void combStatus_GotFocus(object sender, RoutedEventArgs e)
        {
            bStatusFocus = true;
        }

        /// <summary>
        /// Saves the new status only while the combo has focus, so selections set by code are not
        /// saved.
        /// </summary>
        private void combStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bStatusFocus)
            {
                ComboBox combStatus = (ComboBox)sender;
                SetStepActionParams();
            }

        }

        private void combStatus_LostFocus(object sender, RoutedEventArgs e)
        {
            bStatusFocus = false;
        }


        private void txtTaskName_GotFocus(object sender, RoutedEventArgs e)
        {
            bTaskNameFocus = true;
        }

        /// <summary>
        /// With no step name, typing into a non-empty box is refused and the box is cleared.
        /// Clearing the box in that state passes both checks without a message or a save. For
        /// example, with the step name empty, typing "a" shows the error, and the clear that
        /// follows reaches neither branch.
        /// </summary>
        private void txtTaskName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (bTaskNameFocus)
            {
                TextBox txtTaskName = (TextBox)sender;
                if (txtTaskName.IsFocused)
                {
                    if (txtaddStepName.Text.Equals("") && (!txtTaskName.Text.Equals("")))
                    {
                        System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_please_enter_name, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        txtTaskName.Text = "";
                        txtaddStepName.Focus();
                        return;
                    }
                    if (!txtaddStepName.Text.Equals(""))
                    {
                        SetStepActionParams();
                    }
                }
            }
        }

        private void txtTaskName_LostFocus(object sender, RoutedEventArgs e)
        {
            bTaskNameFocus = false;
        }


        /// <summary>
        /// Same focus-flag pattern as the task-name box.
        /// </summary>
        private void txtShellExecutecmd_GotFocus(object sender, RoutedEventArgs e)
        {
            bShellExecCmdFocus = true;
        }

        /// <summary>
        /// Same rule as txtTaskName_TextChanged: saving needs a step name, and only non-empty text
        /// triggers the error.
        /// </summary>
        private void txtShellExecutecmd_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (bShellExecCmdFocus)
            {
                TextBox txtShellExecCmd = (TextBox)sender;
                if (txtShellExecCmd.IsFocused)
                {
                    if (txtaddStepName.Text.Equals("") && (!txtShellExecCmd.Text.Equals("")))
                    {
                        System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_please_enter_name, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        txtShellExecCmd.Text = "";
                        txtaddStepName.Focus();
                        return;
                    }
                    if (!txtaddStepName.Text.Equals(""))
                    {
                        SetStepActionParams();
                    }
                }
            }
        }

        private void txtShellExecutecmd_LostFocus(object sender, RoutedEventArgs e)
        {
            bShellExecCmdFocus = false;
        }

        private void cmbStartMode_GotFocus(object sender, RoutedEventArgs e)
        {
            bStartModeFocus = true;
        }

        /// <summary>
        /// Unlike the text boxes, any change of start mode while the step name is empty shows the
        /// error. No box content is reset here.
        /// </summary>
        private void cmbStartMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bStartModeFocus)
            {
                if (txtaddStepName.Text.Equals(""))
                {
                    System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_please_enter_name, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    txtaddStepName.Focus();
                    return;
                }
                if (!txtaddStepName.Text.Equals(""))
                {
                    SetStepActionParams();
                }
            }
        }

        private void cmbStartMode_LostFocus(object sender, RoutedEventArgs e)
        {
            bStartModeFocus = false;
        }

        private void txtServiceName_GotFocus(object sender, RoutedEventArgs e)
        {
            bServiceNameFocus = true;
        }

        /// <summary>
        /// Same rule as txtTaskName_TextChanged, applied to the service name.
        /// </summary>
        private void txtServiceName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (bServiceNameFocus)
            {
                TextBox txtServiceName = (TextBox)sender;
                if (txtServiceName.IsFocused)
                {
                    if (txtaddStepName.Text.Equals("") && (!txtServiceName.Text.Equals("")))
                    {
                        System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_please_enter_name, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        txtServiceName.Text = "";
                        txtaddStepName.Focus();
                        return;
                    }
                    if (!txtaddStepName.Text.Equals(""))
                    {
                        SetStepActionParams();
                    }
                }
            }
        }

        private void txtServiceName_LostFocus(object sender, RoutedEventArgs e)
        {
            bServiceNameFocus = false;
        }

    }
}
