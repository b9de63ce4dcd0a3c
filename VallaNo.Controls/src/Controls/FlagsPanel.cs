/*
 * Shows an enum value as a row of buttons inside the template part named "Panel": a toggle button
 * for each nonzero member of a [Flags] enum, or one radio-style push button per member for other
 * enums. Changes to Value or TypeName go through OnDependencyPropertyChanged into BindValues,
 * which unhooks the old click handlers, clears the panel and builds new buttons. Button clicks
 * write back into Value. A radio click sets Value inside lockUpdates, and BindValues checks that
 * lock so the panel is not rebuilt under the click; a flag click instead combines bits and
 * triggers a full rebuild. No buttons appear until OnApplyTemplate has set panel.
 */
using VallaNo.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using VallaNo.Reflection;
using VallaNo.Text;

namespace VallaNo.Windows.Controls
{
	public class FlagsPanel : Control {
		/// <summary>
		/// Placeholder members shown only in design mode when neither a value nor a type is
		/// available.
		/// </summary>
		private enum SampleEnum { Value1, Value2, Value3 }

		public static readonly DependencyProperty ValueProperty = RegisterProperty<object, FlagsPanel>("Value", null);
		public static readonly DependencyProperty OrientationProperty = RegisterProperty<Orientation, FlagsPanel>("Orientation", Orientation.Horizontal);
		public static readonly DependencyProperty ButtonStyleProperty = RegisterProperty<Style, FlagsPanel>("ButtonStyle", null);
		/// <summary>
		/// When true, a [Flags] member whose Display name equals "Default", ignoring case, gets no
		/// button.
		/// </summary>
		public static readonly DependencyProperty IgnoreDefaultProperty = RegisterProperty<bool, FlagsPanel>("IgnoreDefault", true);
		/// <summary>
		/// Resolved with Type.GetType, so it needs a name that method can find; it supplies the
		/// enum type while Value is still null.
		/// </summary>
		public static readonly DependencyProperty TypeNameProperty = RegisterProperty<string, FlagsPanel>("TypeName", string.Empty);
		/// <summary>
		/// Zero leaves each button's MinWidth untouched; any positive value is copied to every new
		/// button.
		/// </summary>
		public static readonly DependencyProperty ButtonMinWidthProperty = RegisterProperty<double, FlagsPanel>("ButtonMinWidth", (double)0);

		/// <summary>
		/// Template part found in OnApplyTemplate; while it is null, BindValues builds nothing.
		/// </summary>
		private Panel panel;
		public event RoutedPropertyChangedEventHandler<object> ValueChanged;
		/// <summary>
		/// Held while a radio click writes Value, so the rebuild that the write triggers is
		/// skipped.
		/// </summary>
		private ActionLock lockUpdates = new ActionLock(false);

		public FlagsPanel() : base() {
			DefaultStyleKey = typeof(FlagsPanel);
		}

		public object Value {
			get { return GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public string TypeName {
			get { return (string)GetValue(TypeNameProperty); }
			set { SetValue(TypeNameProperty, value); }
		}

		public double ButtonMinWidth {
			get { return (double)GetValue(ButtonMinWidthProperty); }
			set { SetValue(ButtonMinWidthProperty, value); }
		}

		public Orientation Orientation {
			get { return (Orientation)GetValue(OrientationProperty); }
			set { SetValue(OrientationProperty, value); }
		}

		public Style ButtonStyle {
			get { return (Style)GetValue(ButtonStyleProperty); }
			set { SetValue(ButtonStyleProperty, value); }
		}

		public bool IgnoreDefault {
			get { return (bool)GetValue(IgnoreDefaultProperty); }
			set { SetValue(IgnoreDefaultProperty, value); }
		}

		protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e) {
			base.OnDependencyPropertyChanged(e);

			if (e.Property == ValueProperty) {
				OnValueChanged(e.OldValue, e.NewValue);
			}
			else if (e.Property == TypeNameProperty) {
				OnTypeNameChanged((string)e.OldValue, (string)e.NewValue);
			}
			else if (e.Property == ButtonStyleProperty) {
				OnButtonStyleChanged((Style)e.OldValue, (Style)e.NewValue);
			}
		}

		private void OnTypeNameChanged(string oldValue, string newValue) {

			// A name that does not resolve gives null, so outside design mode the panel is only
			// cleared. A null value is passed, so the first member of the type is shown as
			// checked.
			Type type = Type.GetType(newValue);
			BindValues(type, null);
		}

		private void OnButtonStyleChanged(Style oldStyle, Style newStyle) {

			// Only children that are ToggleButton instances are restyled; buttons built later pick
			// up ButtonStyle in BindValues.
			if (panel != null) {
				foreach (UIElement item in panel.Children) {
					ToggleButton button = item as ToggleButton;
					if (button != null) {
						button.Style = newStyle;
					}
				}
			}
		}

		/// <summary>
		/// Enum.GetValues orders members by their binary value, so this returns the lowest member,
		/// not always the first one declared. Returns null for a non-enum type or an enum with no
		/// members.
		/// </summary>
		protected object GetFirstValueOf(Type enumType) {
			if (enumType.IsEnum) {
				Array enums = Enum.GetValues(enumType);
				if (enums != null && enums.Length > 0) {
					return enums.GetValue(0);
				}
			}
			return null;
		}

		/// <summary>
		/// Works out the value to show before it builds buttons. The type comes from newValue when
		/// no type is given, and a missing value becomes the type's first member. For example,
		/// given typeof(Direction) with North = 0 and a null value, North is chosen and its button
		/// is checked. In design mode SampleEnum fills in when nothing else is found.
		/// </summary>
		protected virtual void BindValues(Type referenceType, object newValue) {
			if (referenceType == null && newValue != null) {
				referenceType = newValue.GetType();
			}
			if (referenceType != null && newValue == null) {
				newValue = GetFirstValueOf(referenceType);
			}
			if(newValue == null && ControlUtility.IsInDesignMode) {
				referenceType = typeof(SampleEnum);
				newValue = SampleEnum.Value1;
			}
			// During a radio click the buttons already show the new choice, so the rebuild is
			// skipped.
			if (panel != null && !lockUpdates.IsLocked) {
				foreach (UIElement item in panel.Children) {
					// Handlers are removed before Clear so that buttons being thrown away no
					// longer call back into this control.
					if (item is ToggleButton) {
						((ToggleButton)item).Click -= OnFlagItemClicked;
					}
					else if (item is RadioPushButton) {
						((RadioPushButton)item).Click -= OnEnumItemClicked;
					}
				}
				panel.Children.Clear();

				if (newValue != null) {
					Type type = newValue.GetType();
					bool isFlags = type.GetAttribute<FlagsAttribute>(false) != null;
					if (type.IsEnum) {
						// A fresh group name on each rebuild keeps these radio buttons apart from
						// those of any other FlagsPanel.
						string groupName = Guid.NewGuid().ToString();
						int j = 0;
						var currentValue = newValue == null ? 0 : newValue;
						Array values = Enum.GetValues(type);
						foreach (object item in values) {
							// Uses the member's DisplayAttribute name when there is one; otherwise
							// the content falls back to the member name passed through Spacify.
							string name = type.GetMember(item.ToString()).FirstOrDefault()?.GetCustomAttribute<DisplayAttribute>(false)?.GetName();

							if (isFlags) {
								// The (int) casts expect an enum whose underlying type is int. A
								// zero member has no bits, so it gets no button. For example, with
								// Value = 3 (Read 1 | Write 2), the Write button has 3 & 2 == 2
								// and is checked.
								if ((int)item != 0 && (!IgnoreDefault || string.Compare(name, "Default", true) != 0)) {
									ToggleButton button = new ToggleButton()
									{
										Content = string.IsNullOrEmpty(name) ? item.ToString().Spacify() : name,
										Tag = item,
										Margin = new Thickness(4),
										IsChecked = ((int)currentValue & (int)item) == (int)item,
										VerticalContentAlignment = VerticalAlignment.Center,
										HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center
									};

									button.Click += OnFlagItemClicked;
									if (ButtonStyle != null) {
										button.Style = ButtonStyle;
									}
									if (ButtonMinWidth > 0) {
										button.MinWidth = ButtonMinWidth;
									}
									panel.Children.Add(button);
								}
							}
							else {
								RadioPushButton button = new RadioPushButton()
								{
									GroupName = groupName,
									Content = string.IsNullOrEmpty(name) ? item.ToString().Spacify() : name,
									Tag = item,
									IsChecked = Equals(currentValue, item),
									VerticalContentAlignment = VerticalAlignment.Center,
									HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center
								};

								button.Click += OnEnumItemClicked;
								if (ButtonStyle != null) {
									button.Style = ButtonStyle;
								}
								if (ButtonMinWidth > 0) {
									button.MinWidth = ButtonMinWidth;
								}
								// The buttons join into one segmented strip: the first is rounded
								// on the left, the last on the right, and the middle ones are
								// square. A -1 margin overlaps adjacent borders. With three
								// members: j 0 is left-rounded with margin 0, j 1 is square at -1,
								// and j 2 is right-rounded at -1.
								if (j == 0 || values.Length == 1) {
									button.CornerRadius = new CornerRadius(16, 0, 0, 16);
									button.Margin = new Thickness(0);
								}
								else if (j == values.Length - 1) {
									button.CornerRadius = new CornerRadius(0, 16, 16, 0);
									button.Margin = new Thickness(-1, 0, 0, 0);
								}
								else {
									button.CornerRadius = new CornerRadius(0);
									button.Margin = new Thickness(-1, 0, 0, 0);
								}
								panel.Children.Add(button);
							}
							// j counts every member, including skipped flag members, but only the
							// radio branch reads it.
							j++;
						}
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the buttons first, then raises ValueChanged with the old and new values.
		/// </summary>
		protected virtual void OnValueChanged(object oldValue, object newValue) {

			BindValues(null, newValue);

			if (ValueChanged != null) {
				ValueChanged(this, new RoutedPropertyChangedEventArgs<object>(oldValue, newValue));
			}
		}

		public override void OnApplyTemplate() {
			panel = this.GetTemplateChild<Panel>("Panel", true);

			// Call the value changed method only because the layout templates have not yet been
			// created and the original call to this method in the value changed method will not
			// be effective. All other calls to this method after that should properly pass a null
			// value for the oldValue parameter so we don't have to call this method to fake a value
			// change
			if (Value == null && !string.IsNullOrEmpty(TypeName)) {
				BindValues(Type.GetType(TypeName), null);
			}
			else {
				// Value is passed as both the old and the new value, so the buttons are rebuilt
				// now that panel exists and ValueChanged fires once.
				OnValueChanged(Value, Value);
			}
		}

		private void OnEnumItemClicked(object sender, RoutedEventArgs e) {
			RadioPushButton radio = sender as RadioPushButton;
			if (radio != null && radio.Tag != null) {
				// IsChecked is a nullable bool; only a checked button writes its member back into
				// Value.
				if (radio.IsChecked == true) {
					lockUpdates.LockOn(() => Value = radio.Tag);
				}
			}
		}

		private void OnFlagItemClicked(object sender, RoutedEventArgs e) {
			ToggleButton button = sender as ToggleButton;

			// Clicks are ignored while Value is null, since there are no bits to combine.
			if (button != null && Value != null) {
				int newValue = (int)Value;
				int tag = (int)button.Tag;

				if (button.IsChecked.GetValueOrDefault()) {
					// Checking sets the member's bits and unchecking clears them. For example,
					// Value 1 with tag 4 becomes 5 when checked; 5 & ~4 returns it to 1.
					newValue = (newValue | tag);
				}
				else {
					newValue = (newValue & ~tag);
				}

				Type type = Value.GetType();
				// Enum.ToObject boxes the number back into the enum type. This write is not
				// locked, so every flag button is rebuilt from the new value.
				Value = Enum.ToObject(type, newValue);
			}
		}
	}
}
