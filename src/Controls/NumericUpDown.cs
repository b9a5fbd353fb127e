/*
 * A WPF numeric spinner control built from a templated text box and increase and decrease repeat
 * buttons that edit a double Value, with optional Minimum and Maximum bounds. Every write to Value
 * goes through coercion. Coercion clamps the number, divides it by Multiplier, formats it with
 * FormatString, writes that text into the text box and parses it back. So Value keeps only the
 * precision the text shows. Typed text reaches Value on Enter, on losing focus or when stepping,
 * and Escape undoes the edit. The buttons, mouse wheel, Up/Down keys and vertical dragging on a
 * button step by Increment times Multiplier, optionally wrapping. TextBoxHelper adds attached
 * watermark and Enter-runs-a-command properties for text boxes.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;

namespace Launcher.Controls
{
	/// <summary>
	/// Each part is optional. The attach methods look parts up by these names and skip any that are
	/// absent or of another type, which leaves the matching field null.
	/// </summary>
	[TemplatePart( Name = "PART_TextBox", Type = typeof( TextBox ) )]
	[TemplatePart( Name = "PART_IncreaseButton", Type = typeof( RepeatButton ) )]
	[TemplatePart( Name = "PART_DecreaseButton", Type = typeof( RepeatButton ) )]
	public class NumericUpDown : Control
	{
		/// <summary>
		/// These fields are filled in OnApplyTemplate and stay null without a template part. Code
		/// that uses TextBox checks it for null, except CancelChanges, which is reached only
		/// through the text box's own Escape binding.
		/// </summary>
		protected RepeatButton DecreaseButton;
		protected RepeatButton IncreaseButton;
		protected TextBox TextBox;

		/// <summary>
		/// Registers every dependency property declared at the bottom of the class. It also keys
		/// the default style to this type, so the control's template comes from a theme style for
		/// NumericUpDown.
		/// </summary>
		static NumericUpDown()
		{
			RepeatButtonsVisibleProperty = DependencyProperty.Register( "RepeatButtonsVisible", typeof( bool ), typeof( NumericUpDown ),
				new FrameworkPropertyMetadata( true ) );

			ButtonBackgroundProperty = DependencyProperty.Register( "ButtonBackground", typeof( Color? ), typeof( NumericUpDown ),
				new FrameworkPropertyMetadata( null ) );

			DefaultValueProperty = DependencyProperty.Register( "DefaultValue", typeof( double ), typeof( NumericUpDown ),
				new FrameworkPropertyMetadata( 0.0 ) );

			// Null means no bound on that side, and it is the default for both Minimum and
			// Maximum.
			MinimumProperty = DependencyProperty.Register( "Minimum", typeof( double? ), typeof( NumericUpDown ),
				new FrameworkPropertyMetadata( null, OnMinimumChanged, OnCoerceMinimumValue ) );

			MaximumProperty = DependencyProperty.Register( "Maximum", typeof( double? ), typeof( NumericUpDown ),
				new FrameworkPropertyMetadata( null, OnMaximumChanged, OnCoerceMaximumValue ) );

			MultiplierProperty = DependencyProperty.Register( "Multiplier", typeof( double ), typeof( NumericUpDown ),
				new FrameworkPropertyMetadata( 1.0 ) );

			IncrementProperty = DependencyProperty.Register( "Increment", typeof( double ), typeof( NumericUpDown ),
				new FrameworkPropertyMetadata( 1.0 ) );

			FormatProperty = DependencyProperty.Register( "FormatString", typeof( string ), typeof( NumericUpDown ),
				new FrameworkPropertyMetadata( "0.00" ) );

			// Value binds two-way by default. CoerceValue runs on every set, and OnValueChanged
			// runs only when the coerced result differs from the old value.
			ValueProperty = DependencyProperty.Register( "Value", typeof( double ), typeof( NumericUpDown ),
				new FrameworkPropertyMetadata( 0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue ) );

			IsLoopingProperty = DependencyProperty.Register( "IsLooping", typeof( bool ), typeof( NumericUpDown ),
				new FrameworkPropertyMetadata( false ) );

			DefaultStyleKeyProperty.OverrideMetadata( typeof( NumericUpDown ), new FrameworkPropertyMetadata( typeof( NumericUpDown ) ) );
		}

		public NumericUpDown()
		{
			// Once the control is loaded, Value's coercion runs again and writes the formatted
			// text into the text box.
			Loaded += new RoutedEventHandler(new Launcher.WeakEventHandler<System.EventArgs>(delegate(System.Object s, System.EventArgs e) {
				InvalidateProperty( ValueProperty );
			}).Handler);
			// Leaving the control commits whatever text has been typed.
			LostFocus += new RoutedEventHandler(new Launcher.WeakEventHandler<System.EventArgs>(delegate (System.Object s, System.EventArgs e) {
				UpdateValue();
			}).Handler);
		}

		[Category( "NumericUpDown" )]
		[DefaultValue( true )]
		public bool RepeatButtonsVisible
		{
			get
			{
				return (bool)GetValue( RepeatButtonsVisibleProperty );
			}
			set
			{
				SetValue( RepeatButtonsVisibleProperty, value );
			}
		}

		[Category( "NumericUpDown" )]
		[DefaultValue( true )]
		public Color? ButtonBackground
		{
			get
			{
				return (Color?)GetValue( ButtonBackgroundProperty );
			}
			set
			{
				SetValue( ButtonBackgroundProperty, value );
			}
		}

		[Category( "NumericUpDown" )]
		[DefaultValue( 0.0 )]
		public double DefaultValue
		{
			get
			{
				return (double)GetValue( DefaultValueProperty );
			}
			set
			{
				SetValue( DefaultValueProperty, value );
			}
		}

		[Category( "NumericUpDown" )]
		[DefaultValue( null )]
		public double? Minimum
		{
			get
			{
				return (double?)GetValue( MinimumProperty );
			}
			set
			{
				SetValue( MinimumProperty, value );
			}
		}


		/// <summary>
		/// Keeps Minimum no greater than Maximum by raising Maximum, then lifts Value up to the new
		/// bound. Example: with Maximum 5 and Value 2, setting Minimum to 8 gives Maximum 8 and
		/// Value 8. A null Minimum changes nothing else.
		/// </summary>
		private static void OnMinimumChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
		{
			var c = sender as NumericUpDown;
			var newValue = (double?)e.NewValue;
			if ( newValue != null ) {
				var min = newValue.Value;
				if ( c.Maximum != null && min > c.Maximum.Value )
				{
					c.Maximum = min;
				}
				if ( min >= c.Value )
				{
					c.Value = min;
				}
			}
		}

		/// <summary>
		/// Double.MinValue counts as "no minimum" and is stored as null.
		/// </summary>
		private static object OnCoerceMinimumValue( DependencyObject element, object baseValue )
		{
			var value = (double?)baseValue;
			if ( value == Double.MinValue )
			{
				return null;
			}
			return value;
		}

		[Category( "NumericUpDown" )]
		[DefaultValue( null )]
		public double? Maximum
		{
			get
			{
				return (double?)GetValue( MaximumProperty );
			}
			set
			{
				SetValue( MaximumProperty, value );
			}
		}

		/// <summary>
		/// Does the same as OnMinimumChanged from the other side. Example: with Minimum 4 and Value
		/// 9, setting Maximum to 2 lowers Minimum to 2 and then Value to 2.
		/// </summary>
		private static void OnMaximumChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
		{
			var c = sender as NumericUpDown;
			var newValue = (double?)e.NewValue;
			if ( newValue != null ) {
				var max = newValue.Value;
				if ( c.Minimum != null && max < c.Minimum.Value )
				{
					c.Minimum = max;
				}
				if ( max <= c.Value )
				{
					c.Value = max;
				}
			}
		}

		private static object OnCoerceMaximumValue( DependencyObject element, object baseValue )
		{
			var value = (double?)baseValue;
			// Double.MaxValue counts as "no maximum" and is stored as null.
			if ( value == Double.MaxValue )
			{
				return null;
			}
			return value;
		}

		[Category( "NumericUpDown" )]
		[DefaultValue( 1.0 )]
		public double Multiplier
		{
			get
			{
				return (double)GetValue( MultiplierProperty );
			}
			set
			{
				SetValue( MultiplierProperty, value );
			}
		}

		[Category( "NumericUpDown" )]
		[DefaultValue( 1.0 )]
		public double Increment
		{
			get
			{
				// The stored Increment is in displayed units, and the getter scales it to Value
				// units. Example: Increment 0.5 with Multiplier 1000 steps Value by 500, while the
				// text changes by 0.5.
				return (double)GetValue( IncrementProperty ) * Multiplier;
			}
			set
			{
				SetValue( IncrementProperty, value );
			}
		}

		[Category( "NumericUpDown" )]
		[DefaultValue( false )]
		public bool IsLooping
		{
			get 
			{
				return (bool)GetValue( IsLoopingProperty );
			}
			set
			{
				SetValue( IsLoopingProperty, value );
			}
		}

		[Category( "NumericUpDown" )]
		[DefaultValue( "0.00" )]
		public String FormatString
		{
			get
			{
				return (String)GetValue( FormatProperty );
			}
			set
			{
				SetValue( FormatProperty, value );
			}
		}

		[Category( "NumericUpDown" )]
		[DefaultValue( 0.0 )]
		public double Value
		{
			get
			{
				return (double)GetValue( ValueProperty );
			}
			set
			{
				SetValue( ValueProperty, value );
			}
		}

		private static void OnValueChanged( DependencyObject element, DependencyPropertyChangedEventArgs e )
		{
			var c = element as NumericUpDown;
			if ( c.TextBox == null )
			{
				return;
			}
			// Setting the limit to 0 and back to 1 empties the text box's undo history, so Escape
			// can undo at most the edits made after this value was shown.
			c.TextBox.UndoLimit = 0;
			c.TextBox.UndoLimit = 1;
		}

		/// <summary>
		/// Rounds Value to what the text can show. Example: with Multiplier 1000 and format "0.00",
		/// 1234 becomes 1.234, is shown as "1.23" and is stored as 1230. Without a text box the
		/// value is still rounded, but nothing is displayed.
		/// </summary>
		private static object CoerceValue( DependencyObject element, object baseValue )
		{
			var c = element as NumericUpDown;
			var value = (double)baseValue;
			c.CoerceValueToBounds( ref value );
			var s = c.ParseDoubleToString( value );
			if ( c.TextBox != null )
			{
				c.TextBox.Text = s;
			}
			return c.ParseStringToDouble( s );
		}

		private String ParseDoubleToString( double d )
		{
			// Does the reverse of ParseStringToDouble, up to format rounding. The text is in units
			// of Multiplier, and any commas in the result become periods.
			return ( d / Multiplier ).ToString( FormatString, CultureInfo.InvariantCulture ).Replace( ",", "." );
		}

		public override string ToString()
		{
			// Unlike the text box, this text formats Value without dividing it by Multiplier.
			return Value.ToString( FormatString, CultureInfo.InvariantCulture ).Replace( ",", "." );
		}

		private readonly RoutedUICommand m_decreaseValueCommand =
			new RoutedUICommand( "DecreaseValue", "DecreaseValue", typeof( NumericUpDown ) );

		private readonly RoutedUICommand m_increaseValueCommand =
			new RoutedUICommand( "IncreaseValue", "IncreaseValue", typeof( NumericUpDown ) );

		private void Button_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			// Capturing the mouse keeps move events arriving after the pointer leaves the button,
			// and the press point becomes the reference for dragging.
			m_mousePos = e.GetPosition( sender as Control );
			( sender as RepeatButton ).CaptureMouse();
			m_isSpinning = true;
		}
		private void Button_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
		{
			m_mousePos = e.GetPosition( sender as Control );
			( sender as RepeatButton ).ReleaseMouseCapture();
			// Moves keyboard focus onto the control itself, away from the text box.
			RemoveFocus();
			m_isSpinning = false;
		}

		/// <summary>
		/// Each step needs 10 or more pixels of vertical travel from the reference point, and the
		/// reference then moves to the pointer. A steady 30-pixel drag downward therefore gives
		/// about three decreases, and dragging upward increases. Moves are ignored unless a left
		/// press on a button started a drag.
		/// </summary>
		private void Control_MouseMove( object sender, MouseEventArgs e )
		{
			double delta = e.GetPosition( sender as Control ).Y - m_mousePos.Y;
			if ( m_isSpinning )
			{
				if ( delta >= 10 )
				{
					DecreaseValue();
					m_mousePos = e.GetPosition( sender as Control );
				}
				else if ( delta <= -10 )
				{
					IncreaseValue();
					m_mousePos = e.GetPosition( sender as Control );
				}
			}
		}

		/// <summary>
		/// The text box must be attached before AttachCommands, which adds the Up/Down key bindings
		/// to it.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			AttachToVisualTree();
			AttachCommands();
		}

		private void TextBox_LostFocus( object sender, RoutedEventArgs routedEventArgs )
		{
			UpdateValue();
		}

		private void TextBox_MouseWheel( object sender, MouseWheelEventArgs e )
		{
			// A wheel delta of zero counts as an increase.
			if ( e.Delta >= 0 )
			{
				IncreaseValue();
			}
			else
			{
				DecreaseValue();
			}
		}

		private void Button_PreviewMouseRightButtonDown( object sender, MouseButtonEventArgs mouseButtonEventArgs )
		{
			// Right-clicking either button resets Value to DefaultValue, clamped by coercion.
			Value = DefaultValue;
		}

		private void AttachToVisualTree()
		{
			AttachTextBox();
			AttachIncreaseButton();
			AttachDecreaseButton();
		}

		private void AttachTextBox()
		{
			var textBox = GetTemplateChild( "PART_TextBox" ) as TextBox;
			if ( textBox != null )
			{
				TextBox = textBox;

				TextBox.LostFocus += new RoutedEventHandler(new Launcher.WeakEventHandler<System.Windows.RoutedEventArgs>(TextBox_LostFocus).Handler);
				TextBox.MouseWheel += new MouseWheelEventHandler( new Launcher.WeakEventHandler<MouseWheelEventArgs>(TextBox_MouseWheel).Handler );
				// With a one-step undo history, Escape can roll back only the latest typed change.
				TextBox.UndoLimit = 1;
				TextBox.IsUndoEnabled = true;
				TextBox.InputBindings.Add( new KeyBinding
				{
					Command = new DelegateCommand( delegate(object arg)
					{
						UpdateValue();
					} ),
					Key = Key.Return
				} );
				TextBox.InputBindings.Add( new KeyBinding
				{
					Command = new DelegateCommand( delegate(object arg)
					{
						CancelChanges();
					} ),
					Key = Key.Escape
				} );

				// Re-running coercion now that the text box exists shows the current Value in it.
				InvalidateProperty( ValueProperty );
			}
		}

		private void AttachIncreaseButton()
		{
			var button = GetTemplateChild( "PART_IncreaseButton" ) as RepeatButton;
			if ( button != null )
			{
				IncreaseButton = button;
				// Because the button cannot take focus, clicking it leaves focus and any
				// uncommitted text in the text box, and IncreaseValue then steps from that text.
				IncreaseButton.Focusable = false;
				// RepeatButton runs this command while it is held. The command's handler is
				// registered in AttachCommands.
				IncreaseButton.Command = m_increaseValueCommand;

				IncreaseButton.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(new Launcher.WeakEventHandler<MouseButtonEventArgs>(Button_MouseLeftButtonDown).Handler);
				IncreaseButton.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(new Launcher.WeakEventHandler<MouseButtonEventArgs>(Button_MouseLeftButtonUp).Handler);
				IncreaseButton.PreviewMouseMove += new MouseEventHandler(new Launcher.WeakEventHandler<MouseEventArgs>(Control_MouseMove).Handler);
				IncreaseButton.PreviewMouseRightButtonDown += new MouseButtonEventHandler( new Launcher.WeakEventHandler<MouseButtonEventArgs>(Button_PreviewMouseRightButtonDown).Handler );
			}
		}

		private void AttachDecreaseButton()
		{
			var button = GetTemplateChild( "PART_DecreaseButton" ) as RepeatButton;
			if ( button != null )
			{
				DecreaseButton = button;
				DecreaseButton.Focusable = false;
				DecreaseButton.Command = m_decreaseValueCommand;

				DecreaseButton.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(new Launcher.WeakEventHandler<MouseButtonEventArgs>(Button_MouseLeftButtonDown).Handler);
				DecreaseButton.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(new Launcher.WeakEventHandler<MouseButtonEventArgs>(Button_MouseLeftButtonUp).Handler);
				DecreaseButton.PreviewMouseMove += new MouseEventHandler(new Launcher.WeakEventHandler<MouseEventArgs>(Control_MouseMove).Handler);
				DecreaseButton.PreviewMouseRightButtonDown += new MouseButtonEventHandler( new Launcher.WeakEventHandler<MouseButtonEventArgs>(Button_PreviewMouseRightButtonDown).Handler );
			}
		}
		
		/// <summary>
		/// The Up and Down keys are bound on this control's own text box, where they come before the
		/// text box's caret keys. Each command instance belongs to one control.
		/// </summary>
		private void AttachCommands()
		{
			CommandBindings.Add( new CommandBinding( m_increaseValueCommand, delegate
			{
				IncreaseValue();
			} ) );

			CommandBindings.Add( new CommandBinding( m_decreaseValueCommand, delegate
			{
				DecreaseValue();
			} ) );

			if ( TextBox != null )
			{
				TextBox.InputBindings.Add( new KeyBinding( m_increaseValueCommand, new KeyGesture( Key.Up ) ) );

				TextBox.InputBindings.Add( new KeyBinding( m_decreaseValueCommand, new KeyGesture( Key.Down ) ) );
			}
		}
		
		/// <summary>
		/// Text that fails to parse, including empty text, gives 0, which coercion then clamps to
		/// the bounds. "2,5" parses as 2.5, and the result is scaled by Multiplier back into Value
		/// units.
		/// </summary>
		public double ParseStringToDouble( String source )
		{
			double d;
			Double.TryParse( source.Replace( ",", "." ), NumberStyles.Float, CultureInfo.InvariantCulture, out d );
			return d * Multiplier;
		}

		/// <summary>
		/// With neither bound set, the value passes through unchanged. Only one side is applied,
		/// since OnMinimumChanged and OnMaximumChanged keep Minimum no greater than Maximum.
		/// </summary>
		private void CoerceValueToBounds( ref double value )
		{
			if ( Minimum != null && value < Minimum.Value )
			{
				value = Minimum.Value;
			}
			else if ( Maximum != null && value > Maximum.Value )
			{
				value = Maximum.Value;
			}
		}

		/// <summary>
		/// Without a template text box there is no typed text, and Value stays as it is.
		/// </summary>
		public void UpdateValue()
		{
			if ( TextBox != null )
			{
				Value = ParseStringToDouble( TextBox.Text );
			}
		}

		private void CancelChanges()
		{
			// Restores the text from before the last edit. It leaves Value as it was, since only
			// commits write Value.
			TextBox.Undo();
		}

		private void RemoveFocus()
		{
			// The control can take focus only for the time it needs to take focus from the text
			// box, which raises the text box's LostFocus and so commits the text.
			Focusable = true;
			Focus();
			Focusable = false;
		}

		/// <summary>
		/// Stepping starts from the typed text, so uncommitted edits count, or from Value when the
		/// template has no text box. The text is clamped first. With looping, bounds 0 to 10, a
		/// step of 3 and text 9, the result wraps to 0, not 2. Without looping, an overshoot is
		/// clamped to Maximum by coercion.
		/// </summary>
		private void IncreaseValue()
		{
			double d = TextBox != null ? ParseStringToDouble( TextBox.Text ) : Value;
			CoerceValueToBounds( ref d );
			if ( IsLooping && Minimum != null && Maximum != null && ( d + Increment ) > Maximum.Value )
			{
				d = Minimum.Value;
			}
			else
			{
				d += Increment;
			}
			Value = d;
		}

		private void DecreaseValue()
		{
			// Mirrors IncreaseValue. With looping, bounds 0 to 10, a step of 3 and text 1, the
			// result wraps to 10, not 8.
			double d = TextBox != null ? ParseStringToDouble( TextBox.Text ) : Value;
			CoerceValueToBounds( ref d );
			if ( IsLooping && Minimum != null && Maximum != null && ( d - Increment ) < Minimum.Value )
			{
				d = Maximum.Value;
			}
			else
			{
				d -= Increment;
			}
			Value = d;
		}

		public static readonly DependencyProperty RepeatButtonsVisibleProperty;
		public static readonly DependencyProperty ButtonBackgroundProperty;
		public static readonly DependencyProperty DefaultValueProperty;
		public static readonly DependencyProperty MinimumProperty;
		public static readonly DependencyProperty MaximumProperty;
		public static readonly DependencyProperty MultiplierProperty;
		public static readonly DependencyProperty IncrementProperty;
		public static readonly DependencyProperty FormatProperty;
		public static readonly DependencyProperty ValueProperty;
		public static readonly DependencyProperty IsLoopingProperty;

		private const double KiloModifier = 1000;
		private const double MegaModifier = 1000000;
		private const double GigaModifier = 1000000000;
		private const double TeraModifier = 1000000000000d;
		private const double MilliModifier = 0.001;
		private const double MicroModifier = 0.000001;
		private const double NanoModifier = 0.000000001;
		private const double PicoModifier = 0.000000000001;

		/// <summary>
		/// The pointer position relative to the pressed button where the drag started or last
		/// stepped.
		/// </summary>
		private       Point   m_mousePos;                 // позиция нажатия клавиши мыши
		/// <summary>
		/// True from a left press on a spin button until its release, and gates drag stepping in
		/// Control_MouseMove.
		/// </summary>
		private bool  m_isSpinning;													// флаг прокрутки кнопок
	}

	/// <summary>
	/// Attached properties that any text box can use.
	/// </summary>
	public static class TextBoxHelper
	{
		/// <summary>
		/// Only stores a string, empty by default, for a style or template to read.
		/// </summary>
		public static readonly DependencyProperty WatermarkProperty =
			DependencyProperty.RegisterAttached( "Watermark", typeof( string ), typeof( TextBoxHelper ),
				new UIPropertyMetadata( string.Empty ) );

		public static string GetWatermark( DependencyObject obj )
		{
			return (string)obj.GetValue( WatermarkProperty );
		}

		public static void SetWatermark( DependencyObject obj, string value )
		{
			obj.SetValue( WatermarkProperty, value );
		}
		
		/// <summary>
		/// The change callback adds the Enter binding the first time a command is set.
		/// </summary>
		public static readonly DependencyProperty CommandOnEnterProperty =
			DependencyProperty.RegisterAttached( "CommandOnEnter", typeof( ICommand ), typeof( TextBoxHelper ),
				new UIPropertyMetadata( null, OnCommandOnEnterChanged ) );
		
		public static ICommand GetCommandOnEnter( DependencyObject obj )
		{
			return obj.GetValue( CommandOnEnterProperty ) as ICommand;
		}

		public static void SetCommandOnEnter( DependencyObject obj, ICommand value )
		{
			obj.SetValue( CommandOnEnterProperty, value );
		}

		/// <summary>
		/// Enter pushes the Text binding to its source before running the command, so the command
		/// sees the typed text. The command gets the text box's DataContext. The target must be a
		/// TextBox. Enter runs whichever command is set when it is pressed.
		/// </summary>
		private static void OnCommandOnEnterChanged( DependencyObject target, DependencyPropertyChangedEventArgs e )
		{
			// Only a change from null adds a key binding, so replacing one command with another
			// adds no second binding.
			if( e.OldValue != null )
			{
				return;
			}
			TextBox control = target as TextBox;
			control.InputBindings.Add( new KeyBinding
			{
				Command = new DelegateCommand( delegate( object arg )
				{
					ICommand command = GetCommandOnEnter( control );
					if( command == null )
					{
						return;
					}
					BindingExpression be = control.GetBindingExpression( TextBox.TextProperty );
					if( be != null )
					{
						be.UpdateSource();
					}
					command.Execute( control.DataContext );
				} ),
				Key = Key.Return
			} );


		}

	}

}
