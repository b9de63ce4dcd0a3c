using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace VallaNo.Windows.Controls
{
    /// <summary>
    /// Custom edit control that provides an IP Address element.
    /// </summary>
    public class IPAddressBox : Control
    {
        #region Fields

        /// <summary>
        /// Registered through the shared helper, so every change to Address is routed through
        /// OnDependencyPropertyChanged below rather than a callback of its own.
        /// </summary>
        public static readonly DependencyProperty AddressProperty = RegisterProperty<string, IPAddressBox>("Address", string.Empty);

        #endregion

        #region Constructors

        /// <summary>
        /// Statically constructs the IPAddressBox
        /// </summary>
        static IPAddressBox()
        {
            // Points the default style lookup at this type, so the theme must supply a template
            // that names all four segment text boxes or OnApplyTemplate throws.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IPAddressBox), new FrameworkPropertyMetadata(typeof(IPAddressBox)));
        }

        #endregion

        #region Properties

        /// <summary>
        /// The address of this control.
        /// </summary>
        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when a dependency property changes on the control
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Base runs first so any handling it adds happens before the Address-specific
            // reaction.
            base.OnDependencyPropertyChanged(e);

            // Only Address is acted on here; other properties flowing through the shared callback
            // are ignored.
            if (e.Property == AddressProperty)
            { OnAddressChanged(e); }
        }
        #endregion

        #region Template Methods

        /// <summary>
        /// Called when the control template is applied to this control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The list is cleared before requerying so a reapplied template does not leave segment
            // references from the old template.
            base.OnApplyTemplate();

            // 1. Clear all elements from the element list, we're about to requery template.
            elements.Clear();

            // 2. Fetch all template elements from the template.
            FirstSegment    = GetTemplateChild<TextBox>("FirstSegment", true);
            // Each segment is required, so a template missing any of the four names fails here
            // with an exception instead of later with null references.
            SecondSegment   = GetTemplateChild<TextBox>("SecondSegment", true);
            ThirdSegment    = GetTemplateChild<TextBox>("ThirdSegment", true);
            FourthSegment   = GetTemplateChild<TextBox>("FourthSegment", true);

            // 3. Add all the IPAddress text elements to the elements list.
            elements.Add(FirstSegment);
            // The list order is the address order: index 0 receives the first dotted part and
            // index 3 the last.
            elements.Add(SecondSegment);
            elements.Add(ThirdSegment);
            elements.Add(FourthSegment);

            // 4. Add event handlers to all elements.
            foreach (var element in elements)
            {
                // 1. Update the Address string when an IP segment is updated.
                element.TextChanged += OnTextElementChanged;

                // 2. Handle various navigation and input control functions on the text elements.
                element.PreviewKeyDown += OnTextElementKeyDownPreview;

                // 3. Add pasting event control handler.
                element.AddHandler(DataObject.PastingEvent, new DataObjectPastingEventHandler(OnElementPasting));

                // 4. Handle focusing events on the text elements.
                element.GotFocus += OnElementGotFocus;
            }

            // 5. Show the current Address in the new segment boxes.
            OnAddressChanged(new DependencyPropertyChangedEventArgs(AddressProperty, null, Address));
        }

        /// <summary>
        /// Handles selecting all text in a text box when it is interacted with.
        /// </summary>
        /// <param name="sender">The element that may recieved focus.</param>
        /// <param name="e">The event arguments.</param>
        private void OnElementGotFocus(object sender, RoutedEventArgs e)
        {
            // 1. If the sender is a valid text box...
            var elementTextBox = sender as TextBox;
            // The handler is only attached to segment text boxes, so the check guards against
            // other senders that the shown code never supplies.
            if (elementTextBox != null)
            {
                // 1. Select all the text in the box.
                elementTextBox.SelectAll();
            }
        }

        /// <summary>
        /// Handles paste events occuring on the text element.
        /// </summary>
        /// <param name="sender">The text box that is about to be pasted into.</param>
        /// <param name="e">The arguments that describe the event.</param>
        private void OnElementPasting(object sender, DataObjectPastingEventArgs e)
        {
            // 1. If the item being pasted is NOT a Unicode text element, disallow it.
            if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                // Non-text data such as images or files is rejected before any parsing is
                // attempted.
                e.CancelCommand();
                // Returning early keeps GetData from being asked for a format that is not present.
                return;
            }

            // 2. If the item being pasted is a Unicode text element, and it is NOT a number, disallow.
            int value;
            // A null result from the cast makes TryParse fail, so the paste is cancelled too; "12"
            // passes, while "1.2" and "abc" are blocked.
            if (!int.TryParse(e.SourceDataObject.GetData(DataFormats.UnicodeText) as string, out value))
            {
                // Only the parse is checked, so a pasted number longer than three digits or above
                // 255 still goes through.
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Called when a text box contained in an IP Address is pressed with a key.
        /// </summary>
        /// <param name="sender">The textbox that the key was pressed on.</param>
        /// <param name="e">The key event information.</param>
        private void OnTextElementKeyDownPreview(object sender, KeyEventArgs e)
        {
            // 1. Ensure the element being interacted with is a valid text box.
            var textBox = sender as TextBox;
            // Keys from any non-TextBox sender are neither handled nor filtered and pass through
            // unchanged.
            if (textBox != null)
            {
                // 1. If a digit key was pressed...
                if (DigitKeys.Contains(e.Key))
                {
                    // 1. Cancel the key if the caret is at the end of the segment and there is not a selection in the textbox.
                    e.Handled = ShouldCancelDigitKeyPress();

                    // 2. Move to next segment as necessary
                    HandleDigitPress();
                }
                // 2. Otherwise, if the left key was pressed...
                else if (MoveBackwardKeys.Contains(e.Key))
                {
                    // 1. Cancel the key if the caret is at the beginning of the segment.
                    e.Handled = ShouldCancelBackwardKeyPress();

                    // 2. Move to previous segment as necessary
                    HandleBackwardKeyPress();
                }
                // 3. Otherwise, if the right key was pressed...
                else if (MoveForwardKeys.Contains(e.Key))
                {
                    // 1. Cancel the key if the caret is at the end of the segment.
                    e.Handled = ShouldCancelForwardKeyPress(textBox);

                    // 2. Move to next segment as necessary
                    HandleForwardKeyPress(textBox);
                }
                // 4. Otherwise, if backspace key was pressed...
                else if (e.Key == Key.Back)
                {
                    // 1. Move to previous segment as necessary
                    HandleBackspaceKeyPress();
                }
                // 5. Otherwise, if the period key was pressed...
                else if (e.Key == Key.OemPeriod)
                {
                    // 1. Ensure the period is not actually put in the box.
                    e.Handled = true;

                    // 2. Handle the key press.
                    HandlePeriodKeyPress();
                }
                // 6. Otherwise, are the keys that are allowed.
                else
                {
                    // 1. Set the handle attribute based on whether the key was one of the paste/copy keys or not.
                    e.Handled = !AreOtherAllowedKeysPressed(e);
                }                
            }
        }

        /// <summary>
        /// Called when the content of a text element has changed.
        /// </summary>
        /// <param name="sender">The text element.</param>
        /// <param name="e">Arguments about the text change.</param>
        private void OnTextElementChanged(object sender, TextChangedEventArgs e)
        {
            // 1. If we updating the container the address, also update the Address property.
            if (!_suppressAddressUpdate)
            {
                // The address is rebuilt from all four boxes on every keystroke, so partial input
                // such as "10..1." is pushed to bindings as typed.
                Address = String.Format("{0}.{1}.{2}.{3}",
                    FirstSegment.Text,
                    SecondSegment.Text,
                    ThirdSegment.Text,
                    FourthSegment.Text);
            }
            
            // 1. If the focused element is a valid text BOX, let's check for length overflow.
            var box = FocusManager.GetFocusedElement(this) as TextBox;
            // The focused box is checked rather than the sender, so text set from code in an
            // unfocused segment never moves focus.
            if (box != null)
            {
                // 1. If the box has a length of three...
                if (box.Text.Length == 3 && box.CaretIndex == box.Text.Length)
                {
                    // 1. Focus next element.
                    MoveFocusToNextSegment(box);
                }
            }
        }

        /// <summary>
        /// Called when the address of this control is changed.
        /// </summary>
        /// <param name="e">Information about the change.</param>
        private void OnAddressChanged(DependencyPropertyChangedEventArgs e)
        {
            // 1. If the new value of the address is valid
            string address = e.NewValue as string;
            // A null address leaves the segments unchanged, so clearing the property does not
            // empty the boxes.
            if (address != null)
            {
                // 1. Suppress the address update so that we don't loop forever... binding...
                _suppressAddressUpdate = true;

                // 2. Assign the segments of the text boxes.
                int i = 0;
                // Extra dotted parts beyond four are dropped, and parts missing from a shorter
                // string leave the trailing boxes with their old text; "1.2" sets only the first
                // two segments.
                foreach (var segment in address.Split('.'))
                {
                    // The bound stops writes past the four segments when the string has more than
                    // three dots or the template has not yet been applied.
                    if (i >= 0 && i < elements.Count)
                    {
                        // Each write raises TextChanged, which is why the suppress flag is set
                        // around this loop.
                        elements[i].Text = segment;
                    }
                    // The counter advances even for skipped parts, so segment positions always
                    // match their place in the string.
                    i++;
                }

                // 3. Reenable address updating based on keypresses.
                _suppressAddressUpdate = false;
            }
        }

        /// <summary>
        /// Determines if the key pressed on a text element is one of the allowed keys.
        /// </summary>
        /// <param name="e">The key event arguments about the key.</param>
        /// <returns>True if the key is one allowed in the text element.</returns>
        private bool AreOtherAllowedKeysPressed(KeyEventArgs e)
        {
            // 1. If the key is ctrl + c.
            if (e.Key == Key.C && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) != 0)
            {
                // A set Control flag is enough; other modifiers held at the same time do not block
                // the shortcut.
                return true;
            }

            // 2. If the key is ctrl + v.
            if (e.Key == Key.V && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) != 0)
            {
                // Paste is let through here, and OnElementPasting then decides whether the
                // clipboard content is accepted.
                return true;
            }

            // 3. If the key is ctrl + a.
            if (e.Key == Key.A && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) != 0)
            {
                // Select-all is accepted in the same way as copy.
                return true;
            }

            // 4. If the key is ctrl + x.
            if (e.Key == Key.X && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) != 0)
            {
                // Cut is accepted in the same way as copy.
                return true;
            }

            // 5. Return if key is a member of the remaining allowed keys.
            return OtherAllowedKeys.Contains(e.Key);
        }
        
        /// <summary>
        /// Handles a digit being pressed... :)
        /// </summary>
        private void HandleDigitPress()
        {
            // 1. Get reference to the text element being interacted with.
            var element = FocusManager.GetFocusedElement(this) as TextBox;
            // This runs after ShouldCancelDigitKeyPress, so a full segment cancels the digit and
            // then moves on to the next box.
            if (element != null)
            {
                // 1. If the text element's length is 3, we must move to the next element and kill the caret...
                if (element.Text.Length == 3 && element.CaretIndex == 3 && element.SelectedText.Length == 0)
                {
                    // 1. Move to next segment.
                    MoveFocusToNextSegment(element);
                }
            }
        }

        /// <summary>
        /// Determines whether or not the key that was just pressed should be ignored.
        /// </summary>
        /// <returns>True if it should be cancelled.</returns>
        private bool ShouldCancelDigitKeyPress()
        {
            // The check reads the text before the key is applied, so a full three-digit box with
            // the caret at the end and no selection refuses a fourth digit.
            var element = FocusManager.GetFocusedElement(this) as TextBox;
            // A selection lets the digit through because it replaces the selected text rather than
            // growing the segment.
            return element != null && element.Text.Length == 3 && element.CaretIndex == 3 && element.SelectedText.Length == 0;
        }

        /// <summary>
        /// Determines whether or not the backward key that was just pressed should be ignored as in cancelled.
        /// </summary>
        /// <returns>True if it should be cancelled.</returns>
        private bool ShouldCancelBackwardKeyPress()
        {
            // At index 0 the Left key is swallowed so the caret does not stay stuck, and
            // HandleBackwardKeyPress moves to the previous segment.
            var element = FocusManager.GetFocusedElement(this) as TextBox;
            // A null focused element means no cancellation, so the key keeps its normal effect.
            return element != null && element.CaretIndex == 0;
        }


        /// <summary>
        /// Handles a backspace being pressed.
        /// </summary>
        private void HandleBackspaceKeyPress()
        {
            // 1. If the element is valid...
            var element = FocusManager.GetFocusedElement(this) as TextBox;
            // Backspace is never marked handled, so within a segment it deletes normally and only
            // jumps segments at the start.
            if (element != null)
            {
                // 1. If the caret is at the beginning and there is no selection...
                if (element.CaretIndex == 0 && element.SelectedText.Length == 0)
                {
                    // 1. Move focus to previous segment
                    MoveFocusToPreviousSegment(element);
                }
            }
        }

        /// <summary>
        /// Handles a backward key being pressed.
        /// </summary>
        private void HandleBackwardKeyPress()
        {
            // 1. If the element is valid...
            var element = FocusManager.GetFocusedElement(this) as TextBox;
            // Moving to the previous segment also happens when the caret is at 0 with a selection,
            // unlike backspace.
            if (element != null)
            {
                // 1. If the caret is at the beginning...
                if (element.CaretIndex == 0)
                {
                    // 1. Move focus to previous segment
                    MoveFocusToPreviousSegment(element);
                }
            }
        }

        /// <summary>
        /// Determines whether or not a forward key press should be ignored.
        /// </summary>
        /// <param name="textBox">The textbox to process</param>
        /// <returns>True if it should be cancelled.</returns>
        private bool ShouldCancelForwardKeyPress(TextBox textBox)
        {
            // Index 3 is the end of a full segment; a shorter segment lets Right move the caret
            // normally.
            return textBox != null && textBox.CaretIndex == 3;
        }

        /// <summary>
        /// Handles a forwardkey being pressed.
        /// </summary>
        /// <param name="element">The element the key was pressed from.</param>
        private void HandleForwardKeyPress(TextBox element)
        {
            // 1. If the element is valid...
            if (element != null)
            {
                // 1. Move focus to next segment
                MoveFocusToNextSegment(element);
            }
        }

        /// <summary>
        /// Handles a period being pressed...
        /// </summary>
        private void HandlePeriodKeyPress()
        {
            // 1. Get reference to the text element being interacted with.
            var element = FocusManager.GetFocusedElement(this) as TextBox;
            // An empty segment or a caret in the middle keeps focus, while the period itself is
            // already suppressed.
            if (element != null)
            {
                // 1. If the text element's length is NOT 0 and the caret is at the end of the element (not mid-element)...
                if (element.Text.Length > 0 && element.CaretIndex == element.Text.Length)
                {
                    // 1. Move to next segment.
                    MoveFocusToNextSegment(element);
                }
            }
        }

        /// <summary>
        /// Moves the focus to the previous segment, if necessary.
        /// </summary>
        /// <param name="currentTextBox">The currently focused textbox we're going to try to want to move focus from.</param>
        private void MoveFocusToPreviousSegment(TextBox currentTextBox)
        {
            // 1. If the current element is not the first in the list...
            if (currentTextBox != FirstSegment)
            {
                // 1. Get index of current element and get previous element.
                var index = elements.FindIndex(box => box == currentTextBox) - 1;
                

                // 2. Remove the current selection from the old box.
                currentTextBox.SelectionLength = 0;

                // 3. Move focus to the previous element in the list.
                currentTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));

                // 4. Set the caret index and select all the text for the previous control.
                elements[index].CaretIndex = elements[index].Text.Length;
                // SelectAll follows the caret placement, so the previous segment ends up fully
                // selected for overwrite.
                elements[index].SelectAll();
            }
        }

        /// <summary>
        /// Moves the focus to the next segment, if necessary.
        /// </summary>
        /// <param name="currentTextBox">The currently focused textbox we're going to try to want to move focus from.</param>
        private void MoveFocusToNextSegment(TextBox currentTextBox)
        {
            // 1. If we're focused on an IP segment that is not the fourth one...
            if (currentTextBox != FourthSegment)
            {
                // 1. Remove the current selection from the old box.
                currentTextBox.SelectionLength = 0;

                // 2. Move focus to the next element in the list.
                currentTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

                // 3. Select all the text for the next control.
                var el = FocusManager.GetFocusedElement(this);
                // Focus traversal may land outside this control, so the cast is only made when a
                // TextBox actually received focus.
                if (el != null && el is TextBox)
                {
                    ((TextBox)el).SelectAll();
                }
            }
        }

        #endregion

        #region Private Properties & Fields
        
        // Elements that construct this IP Address.
        private TextBox FirstSegment;
        /// <summary>
        /// These fields stay null until the template is applied, and handlers only run after that.
        /// </summary>
        private TextBox SecondSegment;
        /// <summary>
        /// Typed digit entry accepts only the top-row keys; numeric keypad digits fall through to
        /// the allowed-key check and are blocked.
        /// </summary>
        private TextBox ThirdSegment;
        /// <summary>
        /// The separator key likewise matches only the main keyboard period, not the keypad
        /// decimal.
        /// </summary>
        private TextBox FourthSegment;

        // List of element references that represent each segment of the IP Address
        List<TextBox> elements = new List<TextBox>();

        // List of keys we care about.
        private static readonly List<Key> DigitKeys = new List<Key>
        {
            Key.D0, Key.D1, Key.D2, Key.D3, Key.D4, Key.D5, Key.D6, Key.D7, Key.D8, Key.D9
        };

        /// <summary>
        /// Keys that indicate the focus should move to the next element.
        /// </summary>
        private static readonly List<Key> MoveForwardKeys = new List<Key>
        {
            Key.Right
        };

        /// <summary>
        /// Keys that indicate the focus should move back an element.
        /// </summary>
        private static readonly List<Key> MoveBackwardKeys = new List<Key>
        {
            Key.Left
        };

        /// <summary>
        /// Other keys that are allowed to be typed in the control.
        /// </summary>
        private static readonly List<Key> OtherAllowedKeys = new List<Key>
        {
            Key.Tab, Key.Delete
        };

        /// <summary>
        /// Flag to suppress the address bindings from being updated when the text boxes are... :)
        /// </summary>
        private bool _suppressAddressUpdate = false;
        #endregion

    }
}
