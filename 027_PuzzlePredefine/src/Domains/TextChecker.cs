/*
 * Restricts what can be typed into a TextBox through two attached properties: CheckType chooses
 * integer or floating-point input, and CheckPositive also rejects a leading minus. Switching
 * CheckType away from None hooks TextChanged and Unloaded, and switching it back to None unhooks
 * them. After each edit the whole text is matched against a regular expression, and a rejected
 * edit is undone by cutting out the characters it inserted.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Puzzle.Predefine.Domains
{
    public static class TextChecker
    {
        /// <summary>
        /// The default is None, and only a change away from None hooks the handlers, so moving
        /// between Integer and Floating keeps the single existing subscription.
        /// </summary>
        public static readonly DependencyProperty CheckTypeProperty = DependencyProperty.RegisterAttached("CheckType",
                                                                                                 typeof(CheckTypeEnum),
                                                                                                 typeof(TextChecker),
                                                                                                 new FrameworkPropertyMetadata(CheckTypeEnum.None, OnCheckTypeValueChanged));
        public static readonly DependencyProperty CheckPositiveProperty = DependencyProperty.RegisterAttached("CheckPositive",
                                                                                                 typeof(bool),
                                                                                                 typeof(TextChecker),
                                                                                                 new FrameworkPropertyMetadata(false, OnCheckPositiveValueChanged));

        /// <summary>
        /// Matches an optional leading minus followed by digits; empty text and a lone "-" also
        /// match, so partial input can still be typed.
        /// </summary>
        private static readonly Regex intRegex = new Regex(@"^-?[0-9]*$");
        /// <summary>
        /// The lookbehind lets a decimal point appear only right after a digit: "12.5", "12." and
        /// "-3." pass, while ".5" and "1.2.3" fail.
        /// </summary>
        private static readonly Regex floatRegex = new Regex(@"^-?[0-9]*((?<=[0-9])\.)?[0-9]*$");

        /// <summary>
        /// Targets other than TextBox are ignored. The early return when the old value was not None
        /// keeps the same handlers from being hooked a second time.
        /// </summary>
        private static void OnCheckTypeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBox textBox)
            {
                if (e.NewValue is CheckTypeEnum checkType)
                {
                    if (CheckTypeEnum.None == (CheckTypeEnum)e.NewValue)
                    {
                        textBox.TextChanged -= Textbox_TextChanged;
                        textBox.Unloaded -= Textbox_Unloaded;
                    }
                    else
                    {
                        if (CheckTypeEnum.None != (CheckTypeEnum)e.OldValue)
                        {
                            return;
                        }
                        
                        textBox.TextChanged += Textbox_TextChanged;
                        textBox.Unloaded += Textbox_Unloaded;
                    }
                    SetCheckType(textBox, checkType);
                }
            }
        }

        private static void OnCheckPositiveValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBox textBox)
            {
                if (e.NewValue is bool value)
                {
                    SetCheckPositive(textBox, value);
                }
            }
        }

        /// <summary>
        /// Accepts the edit when the text passes the regex and, with CheckPositive on, does not
        /// start with '-'; every other Integer or Floating path falls through to the undo below.
        /// With Integer and CheckPositive, typing "a" after "12" gives "12a", which fails, so the
        /// one character added at offset 2 is cut and "12" remains. Typing "-" into an empty box
        /// gives "-", which matches but is negative, so it is cut too.
        /// </summary>
        private static void Textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // An empty box is always accepted, which lets the user clear the field.
                if (0 == e.Changes.Count || string.IsNullOrEmpty(textBox.Text))
                {
                    return;
                }

                switch (GetCheckType(textBox))
                {
                    case CheckTypeEnum.Integer:
                        {
                            if (intRegex.IsMatch(textBox.Text))
                            {
                                if(GetCheckPositive(textBox))
                                {
                                    if ('-' != textBox.Text[0])
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    return;
                                }
                            }
                            break;
                        }
                    case CheckTypeEnum.Floating:
                        {
                            if (floatRegex.IsMatch(textBox.Text))
                            {
                                if (GetCheckPositive(textBox))
                                {
                                    if ('-' != textBox.Text[0])
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    return;
                                }
                            }
                            break;
                        }
                    // With CheckType None, no check runs.
                    default: return;
                }

                // Only the first change is undone, by removing the characters it added at its
                // offset.
                var change = e.Changes.First();
                // The handler is detached while the text is rewritten, so the assignment does not
                // run this check again on its own result.
                textBox.TextChanged -= Textbox_TextChanged;
                textBox.Text = textBox.Text.Remove(change.Offset, change.AddedLength);
                // The caret moves to the end, wherever the undone edit was.
                textBox.CaretIndex = textBox.Text.Length;
                textBox.TextChanged += Textbox_TextChanged;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Unhooks only when no window hosts the box any longer. Nothing hooks the handlers again
        /// on a later Loaded, and because CheckType keeps its value, checking resumes only after
        /// CheckType passes through None.
        /// </summary>
        private static void Textbox_Unloaded(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox && null == Window.GetWindow(textBox))
            {
                textBox.TextChanged -= Textbox_TextChanged;
                textBox.Unloaded -= Textbox_Unloaded;
            }
        }

        public static void SetCheckType(UIElement element, CheckTypeEnum type)
        {
            element.SetValue(CheckTypeProperty, type);
        }

        public static CheckTypeEnum GetCheckType(UIElement element)
        {
            return (CheckTypeEnum)element.GetValue(CheckTypeProperty);
        }

        public static void SetCheckPositive(UIElement element,bool value)
        {
            element.SetValue(CheckPositiveProperty, value);
        }

        public static bool GetCheckPositive(UIElement element)
        {
            return (bool)element.GetValue(CheckPositiveProperty);
        }
    }
}
