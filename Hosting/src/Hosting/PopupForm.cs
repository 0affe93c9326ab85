using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Hosting
{
    /// <summary>
    /// Display options as columns of radio buttons in a popup form, used for choosing languages, translations, squelch options
    /// </summary>
    [ComVisible(false)]
    public partial class PopupForm : Form
    {
        private const int buttonNextColumnOffsetX = 100;
        private const int buttonNextButtonOffsetY = 30;
        private const int buttonColumnCapacity = 10; // e.g. 10 radiobuttons in a row before wrapping to next column
        private const int buttonFirstLocationX = 5;
        private const int buttonFirstLocationY = 2;
        Point panelOuterPadding = new Point(2, 2);
        public List<RadioButton> buttons = new List<RadioButton>();
        List<ToolTip> toolTips = new List<ToolTip>();
        Button buttonThatOpenedThisPopupMenu;
        Action<string> choiceSubmitter;
        bool capitaliseStrings;
        public PopupForm(Form parentForm, Button menuOriginButton, bool capitaliseStrings, Action<string> choiceSubmitter)
        {
            InitializeComponent();
            this.Owner = parentForm;
            this.buttonThatOpenedThisPopupMenu = menuOriginButton;
            this.capitaliseStrings = capitaliseStrings;
            this.choiceSubmitter = choiceSubmitter;
        }

        private void ButtonsRearrange()
        {
            try
            {
                int x = buttonFirstLocationX;
                int y = buttonFirstLocationY;
                int count = 0;
                foreach (RadioButton btn in buttons)
                {
                    // A new column starts after every tenth button. For example, button 10 goes to
                    // x = 105, y = 2, and button 20 goes to x = 205.
                    if (count > 0 && (count % buttonColumnCapacity) == 0)
                    {
                        x += buttonNextColumnOffsetX;
                        y = buttonFirstLocationY;
                    }
                    btn.Location = new Point(x, y);
                    y += buttonNextButtonOffsetY;
                    count++;
                }
                // The height ends one row below the last button. For example, 3 buttons give y = 2
                // + 3*30 = 92. With no buttons the height is 2.
                this.containingGroupPanel.Size = new Size(containingGroupPanel.Size.Width, y); // height to button after last
            }
            catch (Exception ex) { cLog.Warning(ex.ToString()); }
        }

        /// <summary>
        /// The group panel is the arrangement of buttons inside this form. (From MSDN: "A panel is useful for grouping sets of RadioButtons together")
        /// Since a group panel, not the whole popup form, is what receives radiobutton events, we need to resize this form based upon that panel.
        /// Rearrange the group panel first, then call this.
        /// </summary>
        public void ButtonsRearrangeContainer()
        {
            // Call this after ButtonsRearrange so the panel size is current. The form is the panel
            // plus 2 px padding on each side, so the panel sits centred at (2, 2).
            this.Size = new Size(containingGroupPanel.Width + panelOuterPadding.X * 2, containingGroupPanel.Height + panelOuterPadding.Y * 2);
            int pad_x = this.Size.Width - containingGroupPanel.Size.Width;
            int pad_y = this.Size.Height - containingGroupPanel.Height;
            Point offset = new Point(pad_x / 2, pad_y / 2);
            containingGroupPanel.Location = offset;
        }

        public void ButtonsAddOne(string englishName, bool translateText, Image image = null)
        {
            ButtonsAddOne(englishName, englishName, translateText, image);
        }

        public void ButtonsAddOne(string englishName, string englishDisplayText, bool translateText, Image image)
        {
            try
            {
                RadioButton rb = new RadioButton();
                rb.ForeColor = System.Drawing.Color.WhiteSmoke;
                rb.BackColor = System.Drawing.Color.Transparent;
                rb.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F);
                rb.Image = image;
                rb.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage; // "Text appears before the image and is right-aligned. "
                rb.ImageAlign = System.Drawing.ContentAlignment.MiddleRight; // "The image is aligned in the middle of the control. The text is right-aligned. "
                // With translateText set, the Name is capitalised, so the value submitted back to
                // the caller changes case to match.
                rb.Name = translateText == false ? englishName : cGlobals.Capitalize(englishName);
                // Name keeps the untranslated text so the caller always gets the English key back,
                // while Text shows the localized words.
                rb.Text = translateText == false ? englishDisplayText : cLocalization.ExchangeWords(cGlobals.Capitalize(englishDisplayText), true); // note that btn.Name is not changed
                rb.Size = new Size(140, buttonNextButtonOffsetY);
                rb.MouseClick += btnRadio_MouseClick;
                rb.KeyDown += btnRadio_KeyDown;
                // Layout is suspended so the add and the repositioning happen in one layout pass.
                this.SuspendLayout();
                buttons.Add(rb);
                this.containingGroupPanel.Controls.Add(rb);
                ButtonsRearrange();
                this.ResumeLayout();
                this.PerformLayout();
            }
            catch (Exception ex) { cLog.Warning(ex.ToString()); }
        }

        /// <summary>
        /// Check the radio button in this PopupForm that matches the input name.
        /// Intended usage example: pass a language name, check that language in this dropdown/popup.
        /// </summary>
        /// <param name="englishName">Control.Name, i.e. the name of the UI control to look for and check.</param>
        public void ButtonsCheckOne(string englishName)
        {
            // This loop assumes the panel holds only RadioButtons. Any other control type would
            // make the cast throw.
            foreach (RadioButton b in containingGroupPanel.Controls)
            {
                // The match ignores case because Name may have been capitalised when the button
                // was added. If nothing matches, no button changes.
                if (b.Name.ToUpper() == englishName.ToUpper())
                {
                    b.Checked = true;
                    break;
                }
            }
        }

        public void ButtonsRemoveAll()
        {
            // Clearing the controls removes the buttons from the panel but does not dispose them.
            containingGroupPanel.Controls.Clear();
            buttons.Clear();
        }

        /// <summary>
        /// This method only runs in DEBUG builds. In other builds, calls to it are removed.
        /// </summary>
        [Conditional("DEBUG")]
        private void ButtonEnableEnglishToolTip(RadioButton btn)
        {
            try
            {
                ToolTip tipEng = new ToolTip();
                tipEng.SetToolTip(btn, btn.Name);
                toolTips.Add(tipEng);
            }
            catch (Exception ex) { cLog.Warning(ex.ToString()); }
        }

        private void btnRadio_MouseClick(object sender, MouseEventArgs e)
        {
            SubmitChoiceAndHide((RadioButton)sender);
        }

        /// <summary>
        /// Any key press submits, but only when the focused button is already checked.
        /// </summary>
        private void btnRadio_KeyDown(object sender, KeyEventArgs e)
        {
            SubmitChoiceAndHide((RadioButton)sender);
        }

        private void SubmitChoiceAndHide(RadioButton rb)
        {
            // Acting only on a checked button that is still in the list skips events from buttons
            // that are not checked, and from buttons removed by ButtonsRemoveAll.
            if (rb.Checked && buttons.Contains(rb))
            {
                choiceSubmitter(rb.Name);
                this.Hide();
            }
        }

        /// <summary>
        /// A click on the empty panel area closes the popup without making a choice.
        /// </summary>
        public void containingGroupPanel_Click(object sender, EventArgs e)
        {
            this.Hide();
        }
    }
}
