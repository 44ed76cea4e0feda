/*
 * Keeps form controls and data values in step. Each bind call records a CBoundObject for a
 * control, hooks the control's events once, and fills it through show. The filling flag is set
 * around every programmatic fill or clear, so those fills never count as edits. A user edit marks
 * the binding edited. submit then runs validation, converts the control's content through read,
 * writes it to the attribute or renames the node, and refills every binding of the same data,
 * which also clears edited.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Solbetec.Data
{
    /// <summary>A combo box item that shows its key and stands for its value.</summary>
    public class CKeyValuePair
    {
        public string Key;
        public object Value;

        public CKeyValuePair(string key, object value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>
        /// The key is what a combo box lists, since it shows items by ToString; show and read match
        /// and return Value instead.
        /// </summary>
        public override string ToString()
        {
            return Key;
        }
    }

    /// <summary>
    /// One control's binding: to an attribute (a check box to the bits of mask, a text box as
    /// hexadecimal when hex is set) or, for a name box, to a node.
    /// </summary>
    public class CBoundObject
    {
        public Control boundControl;
        public DataAttribute attribute;
        public DataNode node;
        public int mask;
        public bool hex;
        /// <summary>
        /// Set by a user change and cleared by show, so submit writes only when the content was
        /// edited since it was last filled.
        /// </summary>
        public bool edited;
    }

    public delegate bool ValidateDataDelegate(CBoundObject boundObject, out string errorText);
    public delegate void ValidationFailedDelegate(CBoundObject boundObject, string errorText);
    public delegate void DataSubmittedDelegate(CBoundObject boundObject, bool dataChanged);
    public delegate void CBoundObjectDelegate(CBoundObject boundObject);

    /// <summary>
    /// Shows values in controls and writes the user's edits back. Filling a control raises no
    /// event; ControlDataChangedEvent fires on user edits. A text box submits an edit when it loses
    /// focus or on Return, a check box or combo box on each change. A submit asks ValidateDataEvent
    /// first, then writes, shows the value in every control bound to the same data and raises
    /// DataSubmittedEvent.
    /// </summary>
    public class CDataBinding
    {
        /// <summary>
        /// With several handlers, only the last handler's return value and error text decide
        /// whether the submit goes on.
        /// </summary>
        public event ValidateDataDelegate ValidateDataEvent;
        public event ValidationFailedDelegate ValidationFailedEvent;
        public event DataSubmittedDelegate DataSubmittedEvent;
        public event CBoundObjectDelegate ControlDataChangedEvent;

        private Dictionary<Control, CBoundObject> bindings = new Dictionary<Control, CBoundObject>();
        /// <summary>
        /// Controls whose events are already hooked. Handlers are never removed and look up the
        /// current binding on each event, so rebinding a control reuses them instead of adding a
        /// second set that would submit twice.
        /// </summary>
        private HashSet<Control> hooked = new HashSet<Control>();
        /// <summary>
        /// True while show or unbind sets a control: setting Checked or SelectedIndex raises the
        /// same events as a user change, and changed and submit return at once while it is set.
        /// </summary>
        private bool filling;

        public void bind(TextBox control, DataAttribute da)
        {
            bind(control, da, false);
        }

        public void bind(TextBox control, DataAttribute da, bool hex)
        {
            add(new CBoundObject { boundControl = control, attribute = da, hex = hex });
        }

        public void bind(TextBox control, DataNode dn)
        {
            add(new CBoundObject { boundControl = control, node = dn });
        }

        public void bind(CheckBox control, DataAttribute da, int mask)
        {
            add(new CBoundObject { boundControl = control, attribute = da, mask = mask });
        }

        public void bind(ComboBox control, DataAttribute da)
        {
            add(new CBoundObject { boundControl = control, attribute = da });
        }

        private void add(CBoundObject bo)
        {
            Control c = bo.boundControl;
            // Unbinding first empties the control, so a call with neither attribute nor node
            // leaves it unbound and blank.
            unbind(c);
            if ((bo.attribute == null) && (bo.node == null)) {
                return;
            }
            bindings[c] = bo;
            if (hooked.Add(c)) {
                if (c is TextBox) {
                    c.TextChanged += (s, e) => changed(c);
                    c.Leave += (s, e) => submit(c);
                    c.KeyDown += (s, e) => { if (e.KeyCode == Keys.Return) submit(c); };
                } else if (c is CheckBox) {
                    ((CheckBox)c).CheckedChanged += (s, e) => { changed(c); submit(c); };
                } else {
                    ((ComboBox)c).SelectedIndexChanged += (s, e) => { changed(c); submit(c); };
                }
            }
            show(bo);
        }

        /// <summary>Unbinds the control and leaves it empty.</summary>
        public void unbind(Control control)
        {
            if (!bindings.Remove(control)) {
                return;
            }
            filling = true;
            if (control is CheckBox) {
                ((CheckBox)control).Checked = false;
            } else if (control is ComboBox) {
                ((ComboBox)control).SelectedIndex = -1;
            } else {
                control.Text = "";
            }
            filling = false;
        }

        public void reset()
        {
            // A copy of the keys, since unbind removes entries from the dictionary being walked,
            // which would throw.
            foreach (Control c in bindings.Keys.ToList()) {
                unbind(c);
            }
        }

        private void changed(Control c)
        {
            CBoundObject bo;
            if (!filling && bindings.TryGetValue(c, out bo)) {
                bo.edited = true;
                if (ControlDataChangedEvent != null) {
                    ControlDataChangedEvent(bo);
                }
            }
        }

        private void submit(Control c)
        {
            CBoundObject bo;
            // Leaving a text box that was not edited writes nothing. After a failed validation or
            // conversion, edited stays set, so the next Leave or Return tries again with the text
            // as it stands.
            if (filling || !bindings.TryGetValue(c, out bo) || !bo.edited) {
                return;
            }
            string errorText;
            if ((ValidateDataEvent != null) && !ValidateDataEvent(bo, out errorText)) {
                fail(bo, errorText);
                return;
            }
            bool dataChanged;
            if (bo.node != null) {
                // The untrimmed text goes to rename; a refused name is put back by the refresh
                // below.
                dataChanged = bo.node.rename(c.Text);
            } else {
                object value = read(bo, out errorText);
                if (errorText != null) {
                    fail(bo, errorText);
                    return;
                }
                dataChanged = bo.attribute.setValue(value);
            }
            // Refreshes every control bound to the same attribute, or for name boxes the same
            // node, this one included. The edited control then shows the stored form (hex input
            // 0xff comes back as 0xFF), and several check boxes on one attribute show each other's
            // bits.
            foreach (CBoundObject other in bindings.Values.Where(o => (o.attribute == bo.attribute) && (o.node == bo.node)).ToList()) {
                show(other);
            }
            if (DataSubmittedEvent != null) {
                DataSubmittedEvent(bo, dataChanged);
            }
        }

        private void fail(CBoundObject bo, string errorText)
        {
            if (ValidationFailedEvent != null) {
                ValidationFailedEvent(bo, errorText);
            }
        }

        /// <summary>The control's value as the attribute takes it; a number stays a number.</summary>
        private static object read(CBoundObject bo, out string errorText)
        {
            errorText = null;
            object value = bo.attribute.getValue();
            if (bo.boundControl is CheckBox) {
                // Sets or clears the mask bits in the attribute's present value and keeps the
                // others: value 0x1000 with mask 0x2000 gives 0x3000 when checked and 0x1000 when
                // unchecked.
                int v = Convert.ToInt32(value);
                return ((CheckBox)bo.boundControl).Checked ? (v | bo.mask) : (v & ~bo.mask);
            }
            if (bo.boundControl is ComboBox) {
                CKeyValuePair item = ((ComboBox)bo.boundControl).SelectedItem as CKeyValuePair;
                // No selection keeps the present value, so setValue reports no change.
                return (item == null) ? value : item.Value;
            }
            string text = bo.boundControl.Text.Trim();
            // The attribute's present type chooses the conversion: anything but an int gets the
            // text as typed, untrimmed; an int needs a number.
            if (!(value is int)) {
                return bo.boundControl.Text;
            }
            uint u;
            int i;
            // With hex set, a 0x prefix reads the rest as unsigned hexadecimal, so 0x800000 gives
            // 8388608 and 0xFFFFFFFF wraps to -1 under C#'s default unchecked cast. Bad digits
            // after the prefix fall to the error; without the prefix the text is read as a decimal
            // int in the current culture.
            if (bo.hex && text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) {
                if (uint.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out u)) {
                    return (int)u;
                }
            } else if (int.TryParse(text, out i)) {
                return i;
            }
            errorText = "\"" + text + "\" is not a number.";
            return null;
        }

        private void show(CBoundObject bo)
        {
            filling = true;
            Control c = bo.boundControl;
            object value = (bo.node != null) ? bo.node.getRdn() : bo.attribute.getValue();
            // A check box is ticked only when all of its mask bits are set in the value.
            if (c is CheckBox) {
                ((CheckBox)c).Checked = (Convert.ToInt32(value) & bo.mask) == bo.mask;
            } else if (c is ComboBox) {
                ComboBox cob = (ComboBox)c;
                // Items are found by Equals on Value, so a boxed int 1 matches an item holding 1;
                // a value that no item holds leaves no selection.
                cob.SelectedItem = cob.Items.OfType<CKeyValuePair>().FirstOrDefault(i => Equals(i.Value, value));
                if (cob.SelectedItem == null) {
                    cob.SelectedIndex = -1;
                }
            } else {
                // Hex shows uppercase digits with the 0x prefix that read expects. A negative int
                // shows its two's-complement form, -1 as 0xFFFFFFFF, which read turns back into
                // -1.
                c.Text = (bo.hex && (value is int)) ? "0x" + ((int)value).ToString("X") : Convert.ToString(value);
            }
            bo.edited = false;
            filling = false;
        }
    }
}
