using System.Windows.Controls;

namespace RalmeTec.View.Configuration
{
    public partial class TemplateManagement : Page
    {
        /// <summary>
        /// Loads one template step into the parameter grid. xmlNodefillAction is the action-name
        /// element; its siblings hold the command and parameters, and its parent carries the
        /// messageOnly and skipForHku attributes. A null node does nothing. Any exception is shown
        /// to the user, and fields already filled stay filled.
        /// </summary>
        private void FillActionParam(System.Xml.XmlNode xmlNodefillAction)
        {
            try
            {
                System.Xml.XmlNode xmlNode1 = xmlNodefillAction;
                if (xmlNode1 != null)
                {
                    bool flag = false;
                    // messageOnly defaults to false when absent. Convert.ToBoolean accepts "true"
                    // or "false" in any case; other text throws FormatException, which ends up in
                    // the catch.
                    System.Xml.XmlAttribute xmlAttribute1 = xmlNode1.ParentNode.Attributes["messageOnly"];
                    if (xmlAttribute1 != null)
                    {
                        flag = System.Convert.ToBoolean(xmlAttribute1.Value);
                    }
                    System.Xml.XmlNode xmlNode2;
                    // The action name is matched exactly and case-sensitively against the five
                    // known types. Any other text fills no fields, but the enabling loop below
                    // still runs.
                    switch (xmlNode1.InnerText)
                    {
                        case "Registry":
                            this.cmbAddType.SelectedIndex = 0;
                            xmlNode2 = xmlNode1.NextSibling;
                            // Every control in this method is found by its Grid row in
                            // gridActionParam, not by name. The row layout for the selected add
                            // type must match these row numbers. Enumerable.First throws when a
                            // row holds no control of the requested type, and the catch below
                            // reports that as a message box.
                            System.Linq.Enumerable.First<System.Windows.Controls.CheckBox>(System.Linq.Enumerable.Where<System.Windows.Controls.CheckBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.CheckBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.CheckBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 0))).IsChecked = new bool?(flag);
                            bool flag2 = false;
                            if (xmlNode1.ParentNode != null)
                            {
                                // skipForHku follows the same parsing rules as messageOnly and
                                // also defaults to false.
                                System.Xml.XmlAttribute xmlAttribute2 = xmlNode1.ParentNode.Attributes["skipForHku"];
                                if (xmlAttribute2 != null)
                                {
                                    flag2 = System.Convert.ToBoolean(xmlAttribute2.Value);
                                }
                            }
                            System.Windows.Controls.ComboBox comboBox1 = System.Linq.Enumerable.First<System.Windows.Controls.ComboBox>(System.Linq.Enumerable.Where<System.Windows.Controls.ComboBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.ComboBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.ComboBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 1)));
                            // If the node after the action is a "command" element, the registry
                            // operation comes from its text and its parameters come from the node
                            // after it. Otherwise the step is shown as an ADD, and its parameters
                            // are read from the "params" child of the parent.
                            if (xmlNode2.Name.Equals("command"))
                            {
                                // First never returns null, so this check is reached only with a
                                // found combo. A missing row 1 combo has already thrown.
                                if (comboBox1 == null)
                                    break;
                                // The command combo order is ADD 0, DELETEKEY 1, DELETEVALUE 2,
                                // LOAD 3, UNLOAD 4. A command outside these leaves the combo and
                                // fields untouched.
                                switch (xmlNode2.InnerText)
                                {
                                    case "ADD":
                                        comboBox1.SelectedIndex = 0;
                                        System.Xml.XmlNode nextSibling1 = xmlNode2.NextSibling;
                                        // The "./" paths look only at direct children of the
                                        // parameters node, so nested elements with the same names
                                        // are ignored.
                                        System.Xml.XmlNode xmlNode3 = nextSibling1.SelectSingleNode("./keyName");
                                        System.Windows.Controls.TextBox textBox1 = System.Linq.Enumerable.First<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Where<System.Windows.Controls.TextBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.TextBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 2)));
                                        // Key name goes to the row 2 text box for every registry
                                        // command. Reusing rows means the text from a previous
                                        // step stays whenever the element is absent and the branch
                                        // does not clear it.
                                        if (xmlNode3 != null && xmlNode3.Name.Equals("keyName") && textBox1 != null)
                                            textBox1.Text = xmlNode3.InnerText;
                                        System.Xml.XmlNode xmlNode4 = nextSibling1.SelectSingleNode("./valueName");
                                        System.Windows.Controls.TextBox textBox2 = System.Linq.Enumerable.First<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Where<System.Windows.Controls.TextBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.TextBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 3)));
                                        // A missing valueName clears the row 3 box, so an ADD
                                        // without a value name does not keep the previous step's
                                        // text.
                                        if (xmlNode4 != null)
                                        {
                                            if (xmlNode4.Name.Equals("valueName") && textBox2 != null)
                                            {
                                                textBox2.Text = xmlNode4.InnerText;
                                                // flagAddTypeStar makes sure the red asterisk beside
                                                // the type combo (row 4, column 2) is added to the
                                                // grid only once. Repeated loads would otherwise
                                                // stack duplicate labels.
                                                if (!this.flagAddTypeStar)
                                                {
                                                    System.Windows.Controls.Label label = new System.Windows.Controls.Label();
                                                    label.Content = (object)"*";
                                                    label.Name = "lblStarFlag";
                                                    label.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                                                    label.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                                    label.Margin = new System.Windows.Thickness(0.0, 0.0, 3.0, 0.0);
                                                    label.Foreground = (System.Windows.Media.Brush)System.Windows.Media.Brushes.Red;
                                                    label.FontSize = 20.0;
                                                    System.Windows.Controls.Grid.SetRow((System.Windows.UIElement)label, 4);
                                                    System.Windows.Controls.Grid.SetColumn((System.Windows.UIElement)label, 2);
                                                    this.gridActionParam.Children.Add((System.Windows.UIElement)label);
                                                    this.flagAddTypeStar = true;
                                                }
                                            }
                                        }
                                        else if (textBox2 != null)
                                            textBox2.Text = "";
                                        System.Xml.XmlNode xmlNode5 = nextSibling1.SelectSingleNode("./type");
                                        System.Windows.Controls.ComboBox comboBox2 = System.Linq.Enumerable.First<System.Windows.Controls.ComboBox>(System.Linq.Enumerable.Where<System.Windows.Controls.ComboBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.ComboBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.ComboBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 4)));
                                        if (xmlNode5 != null)
                                        {
                                            if (xmlNode5.Name.Equals("type"))
                                            {
                                                // registryType keeps the raw type text, including
                                                // values that fall to the default index.
                                                this.registryType = xmlNode5.InnerText;
                                                // The combo order is unknown/blank 0, REG_BINARY 1,
                                                // REG_DWORD 2, REG_SZ 3, REG_MULTI_SZ 4. For
                                                // example, "REG_DWORD" selects index 2. The match is
                                                // case-sensitive, so "reg_dword" selects 0.
                                                switch (this.registryType)
                                                {
                                                    case "REG_BINARY":
                                                        comboBox2.SelectedIndex = 1;
                                                        break;
                                                    case "REG_DWORD":
                                                        comboBox2.SelectedIndex = 2;
                                                        break;
                                                    case "REG_SZ":
                                                        comboBox2.SelectedIndex = 3;
                                                        break;
                                                    case "REG_MULTI_SZ":
                                                        comboBox2.SelectedIndex = 4;
                                                        break;
                                                    default:
                                                        comboBox2.SelectedIndex = 0;
                                                        break;
                                                }
                                            }
                                        }
                                        else if (comboBox2 != null)
                                            comboBox2.SelectedIndex = 0;
                                        System.Xml.XmlNode xmlNode6 = nextSibling1.SelectSingleNode("./data");
                                        System.Windows.Controls.TextBox textBox3 = System.Linq.Enumerable.First<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Where<System.Windows.Controls.TextBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.TextBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 5)));
                                        // skipForHku is shown for ADD in the row 6 check box and
                                        // for DELETEVALUE in row 4. The other registry commands
                                        // have no such box.
                                        System.Linq.Enumerable.First<System.Windows.Controls.CheckBox>(System.Linq.Enumerable.Where<System.Windows.Controls.CheckBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.CheckBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.CheckBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 6))).IsChecked = new bool?(flag2);
                                        // data fills row 5. A missing data element clears the box,
                                        // so ADD steps never carry over data from an earlier step.
                                        if (xmlNode6 != null)
                                        {
                                            if (!xmlNode6.Name.Equals("data") || textBox3 == null)
                                                break;
                                            textBox3.Text = xmlNode6.InnerText;
                                            break;
                                        }
                                        if (textBox3 == null)
                                            break;
                                        textBox3.Text = "";
                                        break;
                                    case "DELETEKEY":
                                        comboBox1.SelectedIndex = 1;
                                        // DELETEKEY needs only a key name. A missing keyName
                                        // clears row 2.
                                        System.Xml.XmlNode xmlNode7 = xmlNode2.NextSibling.SelectSingleNode("./keyName");
                                        System.Windows.Controls.TextBox textBox4 = System.Linq.Enumerable.First<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Where<System.Windows.Controls.TextBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.TextBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 2)));
                                        if (xmlNode7 != null)
                                        {
                                            if (!xmlNode7.Name.Equals("keyName") || textBox4 == null)
                                                break;
                                            textBox4.Text = xmlNode7.InnerText;
                                            break;
                                        }
                                        if (textBox4 == null)
                                            break;
                                        textBox4.Text = "";
                                        break;
                                    case "DELETEVALUE":
                                        comboBox1.SelectedIndex = 2;
                                        System.Linq.Enumerable.First<System.Windows.Controls.CheckBox>(System.Linq.Enumerable.Where<System.Windows.Controls.CheckBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.CheckBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.CheckBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 4))).IsChecked = new bool?(flag2);
                                        System.Xml.XmlNode nextSibling2 = xmlNode2.NextSibling;
                                        System.Xml.XmlNode xmlNode8 = nextSibling2.SelectSingleNode("./keyName");
                                        System.Windows.Controls.TextBox textBox5 = System.Linq.Enumerable.First<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Where<System.Windows.Controls.TextBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.TextBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 2)));
                                        // DELETEVALUE fills rows 2 and 3 but does not clear them
                                        // when the elements are absent.
                                        if (xmlNode8 != null && xmlNode8.Name.Equals("keyName") && textBox5 != null)
                                            textBox5.Text = xmlNode8.InnerText;
                                        System.Xml.XmlNode xmlNode9 = nextSibling2.SelectSingleNode("./valueName");
                                        System.Windows.Controls.TextBox textBox6 = System.Linq.Enumerable.First<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Where<System.Windows.Controls.TextBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.TextBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 3)));
                                        if (xmlNode9 != null && xmlNode9.Name.Equals("valueName") && textBox6 != null)
                                            textBox6.Text = xmlNode9.InnerText;
                                        break;
                                    case "LOAD":
                                        comboBox1.SelectedIndex = 3;
                                        System.Xml.XmlNode nextSibling3 = xmlNode2.NextSibling;
                                        // LOAD reuses row 2 for the key name and row 3 for the
                                        // file name, the same rows ADD uses for key and value
                                        // name.
                                        System.Xml.XmlNode xmlNode10 = nextSibling3.SelectSingleNode("./keyName");
                                        System.Windows.Controls.TextBox textBox7 = System.Linq.Enumerable.First<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Where<System.Windows.Controls.TextBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.TextBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 2)));
                                        if (xmlNode10 != null)
                                        {
                                            if (xmlNode10.Name.Equals("keyName") && textBox7 != null)
                                                textBox7.Text = xmlNode10.InnerText;
                                        }
                                        else if (textBox7 != null)
                                            textBox7.Text = "";
                                        System.Xml.XmlNode xmlNode11 = nextSibling3.SelectSingleNode("./fileName");
                                        System.Windows.Controls.TextBox textBox8 = System.Linq.Enumerable.First<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Where<System.Windows.Controls.TextBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.TextBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 3)));
                                        if (xmlNode11 != null)
                                        {
                                            if (!xmlNode11.Name.Equals("fileName") || textBox8 == null)
                                                break;
                                            textBox8.Text = xmlNode11.InnerText;
                                            break;
                                        }
                                        if (textBox8 == null)
                                            break;
                                        textBox8.Text = "";
                                        break;
                                    case "UNLOAD":
                                        comboBox1.SelectedIndex = 4;
                                        // UNLOAD needs only the key name in row 2.
                                        System.Xml.XmlNode xmlNode12 = xmlNode2.NextSibling.SelectSingleNode("./keyName");
                                        System.Windows.Controls.TextBox textBox9 = System.Linq.Enumerable.First<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Where<System.Windows.Controls.TextBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.TextBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 2)));
                                        if (xmlNode12 != null)
                                        {
                                            if (!xmlNode12.Name.Equals("keyName") || textBox9 == null)
                                                break;
                                            textBox9.Text = xmlNode12.InnerText;
                                            break;
                                        }
                                        if (textBox9 == null)
                                            break;
                                        textBox9.Text = "";
                                        break;
                                }
                                break;
                            }
                            // With no command element the step is treated as ADD. The command row
                            // is hidden because no operation is stored to choose from.
                            comboBox1.SelectedIndex = 0;
                            this.showCommandRow(false);
                            // The "params" element is looked up under the parent, not as a
                            // sibling, because no command node sits between the action and its
                            // parameters here.
                            System.Xml.XmlNode xmlNode13 = xmlNode1.ParentNode.SelectSingleNode("./params");
                            System.Xml.XmlNode xmlNode14 = xmlNode13.SelectSingleNode("./keyName");
                            System.Windows.Controls.TextBox textBox10 = System.Linq.Enumerable.First<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Where<System.Windows.Controls.TextBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.TextBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 2)));
                            if (xmlNode14 != null && xmlNode14.Name.Equals("keyName") && textBox10 != null)
                                textBox10.Text = xmlNode14.InnerText;
                            System.Xml.XmlNode xmlNode15 = xmlNode13.SelectSingleNode("./valueName");
                            System.Windows.Controls.TextBox textBox11 = System.Linq.Enumerable.First<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Where<System.Windows.Controls.TextBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.TextBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 3)));
                            if (xmlNode15 != null)
                            {
                                if (xmlNode15.Name.Equals("valueName") && textBox11 != null)
                                {
                                    textBox11.Text = xmlNode15.InnerText;
                                    if (!this.flagAddTypeStar)
                                    {
                                        System.Windows.Controls.Label label = new System.Windows.Controls.Label();
                                        label.Content = (object)"*";
                                        label.Name = "lblStarFlag";
                                        label.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                                        label.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                        label.Margin = new System.Windows.Thickness(0.0, 0.0, 3.0, 0.0);
                                        label.Foreground = (System.Windows.Media.Brush)System.Windows.Media.Brushes.Red;
                                        label.FontSize = 20.0;
                                        System.Windows.Controls.Grid.SetRow((System.Windows.UIElement)label, 4);
                                        System.Windows.Controls.Grid.SetColumn((System.Windows.UIElement)label, 2);
                                        this.gridActionParam.Children.Add((System.Windows.UIElement)label);
                                        this.flagAddTypeStar = true;
                                    }
                                }
                            }
                            else if (textBox11 != null)
                                textBox11.Text = "";
                            System.Xml.XmlNode xmlNode16 = xmlNode13.SelectSingleNode("./type");
                            System.Windows.Controls.ComboBox comboBox3 = System.Linq.Enumerable.First<System.Windows.Controls.ComboBox>(System.Linq.Enumerable.Where<System.Windows.Controls.ComboBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.ComboBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.ComboBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 4)));
                            // This is the same type mapping as the ADD command branch: unknown
                            // types select 0, and a missing type resets the combo to 0.
                            if (xmlNode16 != null)
                            {
                                if (xmlNode16.Name.Equals("type"))
                                {
                                    this.registryType = xmlNode16.InnerText;
                                    switch (this.registryType)
                                    {
                                        case "REG_BINARY":
                                            comboBox3.SelectedIndex = 1;
                                            break;
                                        case "REG_DWORD":
                                            comboBox3.SelectedIndex = 2;
                                            break;
                                        case "REG_SZ":
                                            comboBox3.SelectedIndex = 3;
                                            break;
                                        case "REG_MULTI_SZ":
                                            comboBox3.SelectedIndex = 4;
                                            break;
                                        default:
                                            comboBox3.SelectedIndex = 0;
                                            break;
                                    }
                                }
                            }
                            else if (comboBox3 != null)
                                comboBox3.SelectedIndex = 0;
                            System.Xml.XmlNode xmlNode17 = xmlNode13.SelectSingleNode("./data");
                            System.Windows.Controls.TextBox textBox12 = System.Linq.Enumerable.First<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Where<System.Windows.Controls.TextBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.TextBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 5)));
                            // Without data, row 5 is cleared so the editor does not show an
                            // earlier step's data.
                            if (xmlNode17 != null)
                            {
                                if (!xmlNode17.Name.Equals("data") || textBox12 == null)
                                    break;
                                textBox12.Text = xmlNode17.InnerText;
                                break;
                            }
                            if (textBox12 == null)
                                break;
                            textBox12.Text = "";
                            break;
                        case "Service":
                            // Service steps use row 0 for messageOnly, row 1 for the service name
                            // and row 2 for the start mode.
                            this.cmbAddType.SelectedIndex = 1;
                            System.Xml.XmlNode nextSibling5 = xmlNode1.NextSibling;
                            // Service parameters are read by position: child 0 must be serviceName
                            // and child 1 must be startMode. ChildNodes returns null for a missing
                            // index, so the name checks also cover a params node with too few
                            // children.
                            System.Xml.XmlNode xmlNode18 = nextSibling5.ChildNodes[0];
                            System.Linq.Enumerable.First<System.Windows.Controls.CheckBox>(System.Linq.Enumerable.Where<System.Windows.Controls.CheckBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.CheckBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.CheckBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 0))).IsChecked = new bool?(flag);
                            System.Windows.Controls.TextBox textBox13 = System.Linq.Enumerable.First<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Where<System.Windows.Controls.TextBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.TextBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 1)));
                            if (xmlNode18 != null && xmlNode18.Name.Equals("serviceName") && textBox13 != null)
                                textBox13.Text = xmlNode18.InnerText;
                            System.Xml.XmlNode xmlNode19 = nextSibling5.ChildNodes[1];
                            System.Windows.Controls.ComboBox comboBox4 = System.Linq.Enumerable.First<System.Windows.Controls.ComboBox>(System.Linq.Enumerable.Where<System.Windows.Controls.ComboBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.ComboBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.ComboBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 2)));
                            if (xmlNode19 != null && xmlNode19.Name.Equals("startMode") && comboBox4 != null)
                            {
                                // Start mode is compared after upper-casing, so "Auto" and "AUTO"
                                // select the same item. An unrecognized mode leaves the combo's
                                // current selection unchanged.
                                switch (xmlNode19.InnerText.ToUpper())
                                {
                                    // The start mode combo order is AUTO 0, DISABLED 1, MANUAL 2.
                                    case "AUTO":
                                        comboBox4.SelectedIndex = 0;
                                        break;
                                    case "DISABLED":
                                        comboBox4.SelectedIndex = 1;
                                        break;
                                    case "MANUAL":
                                        comboBox4.SelectedIndex = 2;
                                        break;
                                }
                            }
                            break;
                        case "ShellExecute":
                            this.cmbAddType.SelectedIndex = 2;
                            // A shell step with no following node leaves the command box as it
                            // was. Only a node named "command" is copied into row 0.
                            xmlNode2 = xmlNode1.NextSibling;
                            if (xmlNode2 == null)
                                break;
                            System.Windows.Controls.TextBox textBox14 = System.Linq.Enumerable.First<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Where<System.Windows.Controls.TextBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.TextBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 0)));
                            if (!xmlNode2.Name.Equals("command") || textBox14 == null)
                                break;
                            textBox14.Text = xmlNode2.InnerText;
                            break;
                        case "SchTasks":
                            this.cmbAddType.SelectedIndex = 3;
                            System.Xml.XmlNode nextSibling6 = xmlNode1.NextSibling;
                            // Scheduled task steps put the task name in row 0 and the status combo
                            // in row 1. Unlike the registry branches, absent elements do not clear
                            // them.
                            System.Xml.XmlNode xmlNode20 = nextSibling6.SelectSingleNode("./taskName");
                            System.Windows.Controls.TextBox textBox15 = System.Linq.Enumerable.First<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Where<System.Windows.Controls.TextBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.TextBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 0)));
                            if (xmlNode20 != null && xmlNode20.Name.Equals("taskName") && textBox15 != null)
                                textBox15.Text = xmlNode20.InnerText;
                            System.Xml.XmlNode xmlNode21 = nextSibling6.SelectSingleNode("./status");
                            System.Windows.Controls.ComboBox comboBox5 = System.Linq.Enumerable.First<System.Windows.Controls.ComboBox>(System.Linq.Enumerable.Where<System.Windows.Controls.ComboBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.ComboBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.ComboBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 1)));
                            // The status is applied through the combo's Text rather than an index.
                            // After upper-casing it must equal an item's text to select that item.
                            if (xmlNode21 != null && xmlNode21.Name.Equals("status") && comboBox5 != null)
                                comboBox5.Text = xmlNode21.InnerText.ToUpper();
                            break;
                        case "Custom Check":
                            this.cmbAddType.SelectedIndex = 4;
                            System.Xml.XmlNode nextSibling7 = xmlNode1.NextSibling;
                            // A custom check stores its kind in the first sibling and its
                            // parameters in the sibling after that. An unknown kind fills nothing.
                            string innerText = nextSibling7.InnerText;
                            System.Xml.XmlNode xmlNode22 = nextSibling7.NextSibling;
                            System.Windows.Controls.ComboBox comboBox6 = System.Linq.Enumerable.First<System.Windows.Controls.ComboBox>(System.Linq.Enumerable.Where<System.Windows.Controls.ComboBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.ComboBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.ComboBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 0)));
                            // Disk Count and Disk Space share the disk field loader and differ
                            // only in the combo index (0 and 1). Installed Program is index 2.
                            switch (innerText)
                            {
                                case "Disk Count":
                                    comboBox6.SelectedIndex = 0;
                                    this.FillDiskCheckProperties(xmlNode22);
                                    break;
                                case "Disk Space":
                                    comboBox6.SelectedIndex = 1;
                                    this.FillDiskCheckProperties(xmlNode22);
                                    break;
                                case "Installed Program":
                                    comboBox6.SelectedIndex = 2;
                                    this.FillProgramCheckProperties(xmlNode22);
                                    break;
                            }
                            break;
                    }
                    // Enabling depends on the type of the template's parent node. Renvivan
                    // templates are editable only when ExistKeyFile succeeds. MyTemplates are
                    // always editable. Other types keep whatever enabled state the controls
                    // already had.
                    foreach (System.Windows.UIElement child in this.gridActionParam.Children)
                    {
                        switch (this.SelectedTemplateFileViewModel.TemplateFile.ParentNode.Type)
                        {
                            case OSOT.Common.TemplateType.Renvivan:
                                string filePath;
                                // ExistKeyFile is evaluated again for each child. Every child gets
                                // the same result as long as the file state does not change during
                                // the loop.
                                bool flag3 = this.ExistKeyFile(this.SelectedTemplateFileViewModel, out filePath);
                                child.IsEnabled = flag3;
                                break;
                            case OSOT.Common.TemplateType.MyTemplates:
                                child.IsEnabled = true;
                                continue;
                            default:
                                continue;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The message box shows only ex.Message. Fields set before the failure remain in
                // the grid.
                System.Windows.Forms.MessageBox.Show(ex.Message, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Fills a disk check's bounds: noLess in row 1 and noGreater in row 2. The ".//" paths
        /// search all descendants of the parameters node, so the bounds may be nested. A missing
        /// bound leaves its box unchanged, and a null node does nothing.
        /// </summary>
        private void FillDiskCheckProperties(System.Xml.XmlNode xmlNodeParams)
        {
            if (xmlNodeParams == null)
                return;
            // The bound text is copied as is. No number parsing happens here, so a non-numeric
            // value still shows.
            System.Xml.XmlNode xmlNode1 = xmlNodeParams.SelectSingleNode(".//noLess");
            if (xmlNode1 != null)
                System.Linq.Enumerable.First<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Where<System.Windows.Controls.TextBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.TextBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 1))).Text = xmlNode1.InnerText;
            System.Xml.XmlNode xmlNode2 = xmlNodeParams.SelectSingleNode(".//noGreater");
            if (xmlNode2 == null)
                return;
            System.Linq.Enumerable.First<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Where<System.Windows.Controls.TextBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.TextBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 2))).Text = xmlNode2.InnerText;
        }

        /// <summary>
        /// Fills the program name for an installed-program check into row 1. A null parameters node
        /// or a missing programName element leaves the box unchanged.
        /// </summary>
        private void FillProgramCheckProperties(System.Xml.XmlNode xmlNodeParams)
        {
            if (xmlNodeParams == null)
                return;
            // The descendant search finds the first programName at any depth under the parameters
            // node.
            System.Xml.XmlNode xmlNode = xmlNodeParams.SelectSingleNode(".//programName");
            if (xmlNode == null)
                return;
            System.Linq.Enumerable.First<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Where<System.Windows.Controls.TextBox>(System.Linq.Enumerable.OfType<System.Windows.Controls.TextBox>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.gridActionParam.Children)), (System.Func<System.Windows.Controls.TextBox, bool>)(c => System.Windows.Controls.Grid.GetRow((System.Windows.UIElement)c) == 1))).Text = xmlNode.InnerText;
        }
    }
}
