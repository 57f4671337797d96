// Stand-in for the host HMI's page browser (Calleno.OpenCNC.Forms.OCBrowser) and its action
// arguments. A page is an XML view: each child element of the root is a component (Label, Button,
// Input, ListInput, Picture) built as an ordinary WinForms control; its attributes are the
// component's properties, read and written as "Name.Prop" (names and properties ignore case).
// Caption and Value show as the control's text, Left/Top/Width/Height place it, Visible and
// BackColor ("r,g,b") apply; a ListInput lists Items="value=caption;..." and its Value is the
// chosen value. Leaving an Input with a new value, Enter in an Input, or a choice in a ListInput
// raises OnEditorClose.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace Calleno.OpenCNC.Forms
{
    public class ActionEventArgs : EventArgs
    {
        public ActionEventArgs(string szAction)
        {
            Action = szAction;
        }

        public string Action { get; private set; }
    }

    public class OCBrowser : UserControl
    {
        public delegate void EditorCloseEventHandler(object sender, EditorCloseEventArgs e);

        public class EditorCloseEventArgs : EventArgs
        {
            public EditorCloseEventArgs(string szName)
            {
                Name = szName;
            }

            public string Name { get; private set; }
        }

        /// <summary>"Name.Prop" (or "Name" with a fixed property) as an indexer</summary>
        public class PropertyIndexer
        {
            private readonly OCBrowser m_Owner;
            private readonly string m_szProp;

            public PropertyIndexer(OCBrowser owner, string szProp)
            {
                m_Owner = owner;
                m_szProp = szProp;
            }

            public string this[string szKey]
            {
                get { return m_Owner.GetProperty(szKey + m_szProp); }
                set { m_Owner.SetProperty(szKey + m_szProp, value ?? ""); }
            }
        }

        public event EditorCloseEventHandler OnEditorClose;

        private readonly Dictionary<string, Dictionary<string, string>> m_Property = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Control> m_Control = new Dictionary<string, Control>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<Control, List<string>> m_ListValue = new Dictionary<Control, List<string>>();
        private string m_szFocusName = "";
        private bool m_bSetting;

        public OCBrowser()
        {
            ComponentProperty = new PropertyIndexer(this, "");
            ComponentValue = new PropertyIndexer(this, ".Value");
        }

        public int ScreenStretchType { get; set; }
        public bool RefreshEnabled { get; set; }
        public PropertyIndexer ComponentProperty { get; private set; }
        public PropertyIndexer ComponentValue { get; private set; }

        /// <summary>the component that has, or last had, the focus</summary>
        public string FocusName
        {
            get { return m_szFocusName; }
        }

        /// <summary>builds the page's components anew</summary>
        public void LoadPage(string szPagePath, bool bReload)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(szPagePath);
            SuspendLayout();
            Controls.Clear();
            m_Property.Clear();
            m_Control.Clear();
            m_ListValue.Clear();
            m_szFocusName = "";
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (node is XmlElement) { AddComponent((XmlElement)node); }
            }
            ResumeLayout();
        }

        /// <summary>the stand-in page has no components bound to CNC devices, so there is nothing to poll</summary>
        public void RegisterPageUpdateInfo()
        {
        }

        public void UnRegisterPageUpdateInfo()
        {
        }

        public void SetFocusTo(string szName)
        {
            Control ctl;
            if (!m_Control.TryGetValue(szName, out ctl)) { return; }
            ctl.Focus();
            m_szFocusName = ctl.Name;
        }

        /// <summary>an operator's edit, for tests and tries: the editor gets the focus and shows a value, and is closed</summary>
        public void EditComponent(string szName, string szValue)
        {
            SetFocusTo(szName);
            SetProperty(szName + ".Value", szValue);
            CloseEditor(m_Control[szName], szValue);
        }

        private void AddComponent(XmlElement ele)
        {
            Control ctl;
            switch (ele.Name)
            {
                case "Button": ctl = new Button(); break;
                case "Input": ctl = new TextBox(); break;
                case "ListInput": ctl = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList }; break;
                case "Picture": ctl = new Panel() { BorderStyle = BorderStyle.FixedSingle }; break;
                default: ctl = new Label() { AutoEllipsis = true, BorderStyle = BorderStyle.FixedSingle }; break;
            }
            ctl.Name = ele.GetAttribute("Name");
            Controls.Add(ctl);
            if (ctl is ComboBox)
            {
                List<string> lstValue = new List<string>();
                foreach (string szItem in ele.GetAttribute("Items").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] pair = szItem.Split('=');
                    lstValue.Add(pair[0]);
                    ((ComboBox)ctl).Items.Add(pair[pair.Length - 1]);
                }
                m_ListValue[ctl] = lstValue;
                ((ComboBox)ctl).SelectedIndexChanged += delegate { if (!m_bSetting && ((ComboBox)ctl).SelectedIndex >= 0) { CloseEditor(ctl, lstValue[((ComboBox)ctl).SelectedIndex]); } };
            }
            if (ctl is TextBox)
            {
                ctl.Leave += delegate { if (ctl.Text != GetProperty(ctl.Name + ".Value")) { CloseEditor(ctl, ctl.Text); } };
            }
            ctl.Enter += delegate { m_szFocusName = ctl.Name; };
            ctl.KeyDown += delegate (object sender, KeyEventArgs e)
            {
                if (ctl is TextBox && e.KeyCode == Keys.Enter) { CloseEditor(ctl, ctl.Text); }
                OnKeyDown(e);
            };
            m_Control[ctl.Name] = ctl;
            m_Property[ctl.Name] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (XmlAttribute attr in ele.Attributes)
            {
                SetProperty(ctl.Name + "." + attr.Name, attr.Value);
            }
        }

        private void CloseEditor(Control ctl, string szValue)
        {
            m_Property[ctl.Name]["Value"] = szValue;
            if (OnEditorClose != null) { OnEditorClose(this, new EditorCloseEventArgs(ctl.Name)); }
        }

        /// <summary>null when the page has no such component, empty when the property is unset</summary>
        private string GetProperty(string szKey)
        {
            int nDot = szKey.LastIndexOf('.');
            Dictionary<string, string> prop;
            if (nDot < 0 || !m_Property.TryGetValue(szKey.Substring(0, nDot), out prop)) { return null; }
            string szValue;
            return prop.TryGetValue(szKey.Substring(nDot + 1), out szValue) ? szValue : "";
        }

        private void SetProperty(string szKey, string szValue)
        {
            int nDot = szKey.LastIndexOf('.');
            Control ctl;
            if (nDot < 0 || !m_Control.TryGetValue(szKey.Substring(0, nDot), out ctl)) { return; }
            string szProp = szKey.Substring(nDot + 1);
            m_Property[ctl.Name][szProp] = szValue;
            switch (szProp.ToLowerInvariant())
            {
                case "caption":
                case "value":
                    m_bSetting = true;
                    if (ctl is ComboBox) { ((ComboBox)ctl).SelectedIndex = m_ListValue[ctl].IndexOf(szValue.Trim()); }
                    else { ctl.Text = szValue; }
                    m_bSetting = false;
                    break;
                case "visible": ctl.Visible = szValue.Trim().Equals("true", StringComparison.OrdinalIgnoreCase); break;
                case "backcolor":
                    string[] rgb = szValue.Split(',');
                    ctl.BackColor = Color.FromArgb(int.Parse(rgb[0]), int.Parse(rgb[1]), int.Parse(rgb[2]));
                    break;
                case "left": ctl.Left = int.Parse(szValue); break;
                case "top": ctl.Top = int.Parse(szValue); break;
                case "width": ctl.Width = int.Parse(szValue); break;
                case "height": ctl.Height = int.Parse(szValue); break;
            }
        }
    }
}
