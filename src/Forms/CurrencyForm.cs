/*
 * Displays exchange rates for the three currencies returned by CurrencyService.getMyCurrencies and
 * converts an amount typed into any one of three boxes into the other two. The constructor lays
 * out the controls and subscribes to the service's rate-updated event and to the boxes'
 * TextChanged events. It then calls showRates, which caches the rates in m_rates, resets the boxes
 * to 0, fills the rate panels, title, status text and menu, and requests a refresh when a rate is
 * too old. KeyPress handlers control what can be typed. TextChanged handlers parse the text and
 * write converted values into the other boxes while those boxes' handlers are detached, so the
 * updates don't bounce back. OnClosing removes every subscription.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Fluid;
using LORROLIO.Utils;
using LORROLIO.Services;
using LORROLIO.UIControls;
using LORROLIO.Models;
using LORROLIO.Util;
using Microsoft.WindowsCE.Forms;

namespace LORROLIO.Forms
{
	public class CurrencyForm : LorrolioForm
	{
		/// <summary>
		/// recalculate writes a result only when its formatted text is at most this many
		/// characters; a longer result leaves the target box showing its previous value.
		/// </summary>
		private const int MAX_FIELD_LENGTH = 24;
		/// <summary>
		/// The KeyPress filters reject every key except backspace once a box already holds 27 or
		/// more characters, because Length + 1 &gt; 27 is true from a length of 27.
		/// </summary>
		private const int OVERFLOW_MAX_LENGTH = 27;
	
		/// <summary>
		/// Set to 1 January 1800 in the constructor; a rate whose date equals it is treated as
		/// having no date, and the title is shown without one.
		/// </summary>
		private DateTime emptyDate;
				
		/// <summary>
		/// Filled by showRates and indexed 0 to 2 by the converters and menu handlers, so the
		/// service must return at least three rates; it stays null until the first showRates call.
		/// </summary>
		private CurrencyRate[] m_rates = null;
		private ControlsProperties properties = ControlsProperties.getInstance();
		/// <summary>
		/// Wraps showRates so that ratesUpdated can pass it to Invoke.
		/// </summary>
		private SimpleDelegate rateUpdatedDelegate = null;
		/// <summary>
		/// The culture's currency decimal separator; the filters compare only its first character,
		/// and both '.' and ',' keys insert this separator.
		/// </summary>
		private string currencySeparator = null;
		private System.ComponentModel.IContainer components = null;

        
		public CurrencyForm()
		{			
			// Must run first, because every following line uses the controls it creates.
			InitializeComponent();
			
			ReinitializeControls();
			
			emptyDate = new DateTime(1800, 1, 1);
			// Read once here, so the filters and formatting use the separator that was current
			// when the form was built.
			currencySeparator = System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator;
			
			// Sizes the scrolling background panel to the working area; sip_EnabledChanged later
			// changes its Height by the input panel's height.
			Rectangle workingArea = WorkingArea;
			backgrpanel.Location = new Point(0, workingArea.Y);
			backgrpanel.Height = workingArea.Height;
			backgrpanel.Width = workingArea.Width;
			
			// Centers the title in the rates panel using integer division; for example, width 240
			// and title width 185 give x = 120 - 92 = 28.
			title.Location = new Point((ratespanel.Width/2)-title.Width/2, 5);
			title.TextAlign = ContentAlignment.TopCenter;
			calculatelabel.Location = new Point((calculatepanel.Width/2)-calculatelabel.Width/2, 5);
			
			title.Font = properties.FontMainBold;
			calculatelabel.Font = properties.FontMainBold;
			firstValue.Font = properties.FontMain;
			secondValue.Font = properties.FontMain;
			thirdValue.Font = properties.FontMain;
			statuslabel.Font = properties.FontAdditional;
			
			// This subscription must be undone in OnClosing, or the service keeps a reference to
			// the closed form and keeps calling into it.
			rateUpdatedDelegate = new SimpleDelegate(showRates);
			CurrencyService.getInstance().onCurrencyRateUpdated += new FeedsChangedHandler(ratesUpdated);
			
			// Attached before showRates runs; showRates detaches these handlers itself while it
			// writes the initial zeros.
			firstValueBox.TextChanged += new EventHandler(firstValueBoxChange);
			secondValueBox.TextChanged += new EventHandler(secondValueBoxChange);
			thirdValueBox.TextChanged += new EventHandler(thirdValueBoxChange);
            
			showRates();
		}


		/// <summary>
		/// Invoke runs showRates on the thread that owns the form's handle and waits for it to
		/// finish, so the service can raise this event from any thread.
		/// </summary>
		private void ratesUpdated(object sender)
		{
			Invoke(rateUpdatedDelegate);
		}

		
		private void showRates()
		{
			CurrencyRate[] rates = CurrencyService.getInstance().getMyCurrencies();	
			m_rates = rates;

			// удаляем обработчики, чтобы видимое обновление полей не вызвало пересчета
			firstValueBox.TextChanged -= new EventHandler(firstValueBoxChange);
			// Removing with a new delegate instance works because delegates with the same target
			// and method compare equal; if the handler is not attached, the removal does nothing.
			secondValueBox.TextChanged -= new EventHandler(secondValueBoxChange);
			thirdValueBox.TextChanged -= new EventHandler(thirdValueBoxChange);
			
			firstValue.Text = rates[0].symbol + ":";
			// Every refresh resets all three amounts to 0, discarding whatever the user had
			// entered.
			firstValueBox.Text = "0";
			
			secondValue.Text = rates[1].symbol + ":";
			secondValueBox.Text = "0";
			
			thirdValue.Text = rates[2].symbol + ":";
			thirdValueBox.Text = "0";
			
			// возвращаем обработчики
			firstValueBox.TextChanged += new EventHandler(firstValueBoxChange);
			secondValueBox.TextChanged += new EventHandler(secondValueBoxChange);
			thirdValueBox.TextChanged += new EventHandler(thirdValueBoxChange);
			
			// The first currency is the base of both panels: firstRate pairs it with the second
			// currency and secondRate with the third.
			firstRate.updateCurrency(rates[0], rates[1]);
			secondRate.updateCurrency(rates[0], rates[2]);
			
			firstRate.setText();
			secondRate.setText();
			
			// проверяем, не помечены ли курсы как устаревшие, если да - запускаем обновление
			for( int i = 0; i < rates.Length; i++ )
			{
				// Rates whose symbol is "RUR" are left out of the age check.
				if (!rates[i].symbol.Equals("RUR") )
				{
					DateTime updatedDate = rates[i].lastUpdate;				
					// Because an hour is subtracted from now, a rate counts as stale only 25 hours
					// after its lastUpdate; for example, a rate updated at 10:00 yesterday
					// triggers a refresh from 11:00 today. Each stale rate makes its own
					// updateRateAsync call in this loop.
					DateTime currentDate = DateTime.Now.AddHours(-1);
					
					TimeSpan timediff = currentDate - updatedDate;
					if( timediff.TotalHours >= 24 )
						CurrencyService.getInstance().updateRateAsync();
				}
			}
			
			// выводим сообщение о состоянии курсов
			for( int i = 0; i < rates.Length; i++ )
			{
				// The title and status come from the first rate that isn't "RUR" (note the break);
				// if every rate is "RUR", both keep their previous text.
				if (!rates[i].symbol.Equals("RUR") )
				{
					DateTime date = rates[i].date;
					if( date.Equals(emptyDate) )
						title.Text = "Курсы на ";
					else
						title.Text = "Курсы на " + date.ToString("dd.MM.yyyy");
					
					string updatedString = DateTimeUtils.getUpdated(rates[i].lastUpdate);
					statuslabel.Text = updatedString + "\nКурсы установлены ЦБ РФ";
					break;
				}
			}
			
			// Runs last, after m_rates is set, so the menu captions match the currencies now
			// shown.
			makeMenu();
		}
		
		private void makeMenu()
		{
			if (m_rates != null)
			{
				// Fetches the list from the service again instead of reusing the array that
				// showRates just cached.
				m_rates = CurrencyService.getInstance().getMyCurrencies();
				this.menufirstValue.Text = "Изменить " + m_rates[0].symbol;
				this.menusecondValue.Text = "Изменить " + m_rates[1].symbol;
				this.menuthirdValue.Text = "Изменить " + m_rates[2].symbol;
			}
		}
		
		/// <summary>
		/// TextChanged handler for the first box; it filters the text, parses it and converts the
		/// amount into the second and third boxes.
		/// </summary>
		private void firstValueBoxChange(object sender, System.EventArgs e)
		{				
			decimal currentValue;
			char currentSymbol;
			string currNumbers = "";
			
			// This keeps only digits and the first occurrence of the first character of the
			// culture's currency decimal separator, so pasted letters, spaces, group separators or
			// a second separator are dropped.
			for( int i = 0; i < firstValueBox.Text.Length; i++ )
			{
				currentSymbol = firstValueBox.Text[i];
				if( Char.IsDigit(currentSymbol) || (currentSymbol == currencySeparator[0] && currNumbers.IndexOf(currentSymbol) == -1) )
					currNumbers += currentSymbol.ToString();
			}
			// This handler stays attached to its own box, so writing the filtered text back can
			// re-enter it; the second pass filters text that is already clean and changes nothing.
			firstValueBox.Text = currNumbers;
				
			// An empty box or a lone separator counts as 0. Otherwise the text is parsed with the
			// current culture, so with ',' as the separator "12,5" becomes 12.5.
			if( firstValueBox.Text.Equals("") || firstValueBox.Text.Equals(currencySeparator) )
				currentValue = new decimal(0);
			else
				currentValue = decimal.Parse(firstValueBox.Text, System.Globalization.NumberStyles.Any);
			
			// Detached so that writing the results doesn't run the other boxes' conversions, which
			// would write back into this box and into each other.
			secondValueBox.TextChanged -= new EventHandler(secondValueBoxChange);
			thirdValueBox.TextChanged -= new EventHandler(thirdValueBoxChange);
			
			// The factor is the first currency's rate per unit divided by the second's. For
			// example, with rates 90/1 and 45/1 the factor is 2, so typing 10 into the first box
			// gives 20; a rate of 30 for a nominal of 10 counts as 3 per unit.
			recalculate(secondValueBox, currentValue, 
			            (m_rates[0].rate/m_rates[0].nominal)/(m_rates[1].rate/m_rates[1].nominal));
			
			recalculate(thirdValueBox, currentValue, 
			            (m_rates[0].rate/m_rates[0].nominal)/(m_rates[2].rate/m_rates[2].nominal));
			
			secondValueBox.TextChanged += new EventHandler(secondValueBoxChange);
			thirdValueBox.TextChanged += new EventHandler(thirdValueBoxChange);
			
		}
		
		/// <summary>
		/// Mirrors firstValueBoxChange, with the second currency as the source and the first and
		/// third boxes as targets.
		/// </summary>
		private void secondValueBoxChange(object sender, System.EventArgs e)
		{
			decimal currentValue;
			
			char currentSymbol;
			string currNumbers = "";
			
			for( int i = 0; i < secondValueBox.Text.Length; i++ )
			{
				currentSymbol = secondValueBox.Text[i];
				if( Char.IsDigit(currentSymbol) || (currentSymbol == currencySeparator[0] && currNumbers.IndexOf(currentSymbol) == -1) )
					currNumbers += currentSymbol.ToString();
			}
			secondValueBox.Text = currNumbers;
				
			if( secondValueBox.Text.Equals("") || secondValueBox.Text.Equals(currencySeparator) )
				currentValue = new decimal(0);
			else
				currentValue = decimal.Parse(secondValueBox.Text, System.Globalization.NumberStyles.Any);
			
			

			firstValueBox.TextChanged -= new EventHandler(firstValueBoxChange);
			thirdValueBox.TextChanged -= new EventHandler(thirdValueBoxChange);
			
			// The factor is the second currency's rate per unit divided by the first's, the
			// inverse of the factor firstValueBoxChange uses for this pair.
			recalculate(firstValueBox, currentValue,
			            (m_rates[1].rate/m_rates[1].nominal)/(m_rates[0].rate/m_rates[0].nominal));
			
			recalculate(thirdValueBox, currentValue,
			            (m_rates[1].rate/m_rates[1].nominal)/(m_rates[2].rate/m_rates[2].nominal));
			
			
			firstValueBox.TextChanged += new EventHandler(firstValueBoxChange);
			thirdValueBox.TextChanged += new EventHandler(thirdValueBoxChange);
		}
		
		/// <summary>
		/// Mirrors firstValueBoxChange, with the third currency as the source and the second and
		/// first boxes as targets.
		/// </summary>
		private void thirdValueBoxChange(object sender, System.EventArgs e)
		{
			decimal currentValue;
			
			char currentSymbol;
			string currNumbers = "";
			
			for( int i = 0; i < thirdValueBox.Text.Length; i++ )
			{
				currentSymbol = thirdValueBox.Text[i];
				if( Char.IsDigit(currentSymbol) || (currentSymbol == currencySeparator[0] && currNumbers.IndexOf(currentSymbol) == -1) )
					currNumbers += currentSymbol.ToString();
			}
			thirdValueBox.Text = currNumbers;
				
			if( thirdValueBox.Text.Equals("") || thirdValueBox.Text.Equals(currencySeparator) )
				currentValue = new decimal(0);
			else
				currentValue = decimal.Parse(thirdValueBox.Text, System.Globalization.NumberStyles.Any);
			
			

			secondValueBox.TextChanged -= new EventHandler(secondValueBoxChange);
			firstValueBox.TextChanged -= new EventHandler(firstValueBoxChange);
			
			recalculate(secondValueBox, currentValue,
			            (m_rates[2].rate/m_rates[2].nominal)/(m_rates[1].rate/m_rates[1].nominal));
			
			recalculate(firstValueBox, currentValue,
			            (m_rates[2].rate/m_rates[2].nominal)/(m_rates[0].rate/m_rates[0].nominal));
			
			
			secondValueBox.TextChanged += new EventHandler(secondValueBoxChange);
			firstValueBox.TextChanged += new EventHandler(firstValueBoxChange);
		}

		private void recalculate(TextBox field, decimal value, float rate)
		{				
			// A zero-over-zero cross rate gives NaN, and a target rate of zero an infinite one; the
			// target box then shows 0.
			if (Single.IsNaN(rate) || Single.IsInfinity(rate)) 
				field.Text = "0";
			else 
			{
				// "#.####" rounds to four fraction digits and drops leading and trailing zeros, so
				// 2/3 gives ".6667", 0.5 gives ".5" and 0 gives "". The branches below add a
				// leading 0 to the first two cases and replace the empty case with "0".
				string currValue = (value * (decimal)rate).ToString("#.####");
				if (currValue.Length <= MAX_FIELD_LENGTH) 
				{
					if (currValue.Length != 0 && currValue[0].Equals(currencySeparator[0]))
						field.Text = "0" + currValue;
					else if (currValue.Length == 0)
						field.Text = "0";
						else
						field.Text = currValue;
				}
			}
		}

		
		/// <summary>
		/// Bound to the right-hand top-level menu item; it closes the form, which runs OnClosing.
		/// </summary>
		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			Close();
		}
		
		/// <summary>
		/// The index passed here is the slot in m_rates, matching the caption makeMenu gave this
		/// item.
		/// </summary>
		private void menufirstValueClick(object sender, System.EventArgs e)
		{
			FormManager.ShowForm(this, new CurrencySelectionForm(m_rates[0].symbol,0));
		}

		private void menusecondValueClick(object sender, System.EventArgs e)
		{
			FormManager.ShowForm(this, new CurrencySelectionForm(m_rates[1].symbol,1));
		}
		
		private void menuthirdValueClick(object sender, System.EventArgs e)
		{
			FormManager.ShowForm(this, new CurrencySelectionForm(m_rates[2].symbol,2));
		}
		
		/// <summary>
		/// Only starts the refresh; the form is redrawn when the service raises
		/// onCurrencyRateUpdated.
		/// </summary>
		private void updateRates(object sender, System.EventArgs e)
		{
			CurrencyService.getInstance().updateRateAsync();
		}
		
		private void close(object sender, System.EventArgs e)
		{
			this.Close();
		}
		
        
		#region dispose 
		
		/// <summary>
		/// Detaches the service event, the three TextChanged handlers and the input panel handler
		/// before the base closing logic runs.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			CurrencyService.getInstance().onCurrencyRateUpdated -= new FeedsChangedHandler(ratesUpdated);
			firstValueBox.TextChanged -= new EventHandler(firstValueBoxChange);
			secondValueBox.TextChanged -= new EventHandler(secondValueBoxChange);
			thirdValueBox.TextChanged -= new EventHandler(thirdValueBoxChange);
			sip.EnabledChanged -= new System.EventHandler(sip_EnabledChanged);
			
			base.OnClosing(e);
		}

		/// <summary>
		/// Disposes the designer container if one was created, then the base form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		#endregion
			
		
		/// <summary>
		/// KeyPress filter for the first box. It allows digits and backspace, and turns '.' or ','
		/// into the culture separator, allowing only one separator per box.
		/// </summary>
		private void enterCur1(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (firstValueBox.Text.Length + 1 > OVERFLOW_MAX_LENGTH)
			{
				if (e.KeyChar == 8) e.Handled = false;
				else e.Handled = true;
			}
			else
			{
				if (!char.IsDigit(e.KeyChar))
				{
					if (e.KeyChar == '.' || e.KeyChar == ',')
					{
						for (int i = 0; i < firstValueBox.Text.Length; i++)
						{
							// The check looks for the culture separator, not for the key typed, so
							// pressing '.' is blocked when ',' is the separator already in the
							// box.
							if (firstValueBox.Text[i].Equals(currencySeparator[0]))
							{
								e.Handled = true;
								break;
							}
						}
					}
					else if (e.KeyChar == 8)
					{
						e.Handled = false;
					}
					else
						e.Handled = true;
				}

				if (!e.Handled)
				{
					// When the box holds just "0", a separator typed before the zero gives "0,0"
					// with the caret at 2 (for ',' as separator). A digit typed after the zero
					// clears the box, so the digit replaces it: "0" then '5' gives "5".
					if (firstValueBox.Text == "0" && firstValueBox.SelectionStart == 0
						&& (e.KeyChar == '.' || e.KeyChar == ','))
					{
						firstValueBox.Text = "0" + currencySeparator + "0";
						firstValueBox.SelectionStart = 2;
						e.Handled = true;
					}
					else if (firstValueBox.Text == "0" && firstValueBox.SelectionStart == 1
						&& char.IsDigit(e.KeyChar))
						firstValueBox.Text = "";
						else 
						{
							// A separator typed into an empty box gives "0" plus the separator,
							// with the caret after it.
							if ((e.KeyChar == '.' || e.KeyChar == ',') && firstValueBox.Text.Equals(""))
							{
								firstValueBox.Text = "0" + currencySeparator;
								firstValueBox.SelectionStart = 2;
								e.Handled = true;
							}
							else if (e.KeyChar == '.' || e.KeyChar == ',')
							{
								// The separator is inserted at the caret and the key is
								// suppressed; any selected text is kept. For example, "25" with
								// the caret at 1 becomes "2,5", and with the caret at 0 becomes
								// "0,25" with the caret at 2.
								string before, after;
								if (firstValueBox.SelectionStart == 0)
									before = "0" + firstValueBox.Text.Substring(0,firstValueBox.SelectionStart);
								else
									before = firstValueBox.Text.Substring(0,firstValueBox.SelectionStart);
									
								after = firstValueBox.Text.Substring(firstValueBox.SelectionStart);
								
								firstValueBox.Text = before + currencySeparator + after;
								firstValueBox.SelectionStart = before.Length + 1;
								e.Handled = true;
							}
						
						}
				}
			}
		}


		/// <summary>
		/// Same filter as enterCur1, applied to the second box.
		/// </summary>
		private void enterCur2(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (secondValueBox.Text.Length + 1 > OVERFLOW_MAX_LENGTH)
			{
				if (e.KeyChar == 8) e.Handled = false;
				else e.Handled = true;
			}
			else
			{
				if (!char.IsDigit(e.KeyChar))
				{
					if (e.KeyChar == '.' || e.KeyChar == ',')
					{
						for (int i = 0; i < secondValueBox.Text.Length; i++)
						{
							if (secondValueBox.Text[i].Equals(currencySeparator[0]))
							{
								e.Handled = true;
								break;
							}
						}
					}
					else if (e.KeyChar == 8)
					{
						e.Handled = false;
					}
					else
						e.Handled = true;
				}

				if (!e.Handled)
				{
					if (secondValueBox.Text == "0" && secondValueBox.SelectionStart == 0
						&& (e.KeyChar == '.' || e.KeyChar == ','))
					{
						secondValueBox.Text = "0" + currencySeparator + "0";
						secondValueBox.SelectionStart = 2;
						e.Handled = true;
					}
					else if (secondValueBox.Text == "0" && secondValueBox.SelectionStart == 1
						&& char.IsDigit(e.KeyChar))
						secondValueBox.Text = "";
						else 
						{
							if ((e.KeyChar == '.' || e.KeyChar == ',') && secondValueBox.Text.Equals(""))
							{
								secondValueBox.Text = "0" + currencySeparator;
								secondValueBox.SelectionStart = 2;
								e.Handled = true;
							}
							else if (e.KeyChar == '.' || e.KeyChar == ',')
							{
								string before, after;
								if (secondValueBox.SelectionStart == 0)
									before = "0" + secondValueBox.Text.Substring(0,secondValueBox.SelectionStart);
								else
									before = secondValueBox.Text.Substring(0,secondValueBox.SelectionStart);
									
								after = secondValueBox.Text.Substring(secondValueBox.SelectionStart);
								
								secondValueBox.Text = before + currencySeparator + after;
								secondValueBox.SelectionStart = before.Length + 1;
								e.Handled = true;
							}
						
						}
				}
			}
		}

		
		/// <summary>
		/// Same filter as enterCur1, applied to the third box.
		/// </summary>
		private void enterCur3(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (thirdValueBox.Text.Length + 1 > OVERFLOW_MAX_LENGTH)
			{
				if (e.KeyChar == 8) e.Handled = false;
				else e.Handled = true;
			}
			else
			{
				if (!char.IsDigit(e.KeyChar))
				{
					if (e.KeyChar == '.' || e.KeyChar == ',')
					{
						for (int i = 0; i < thirdValueBox.Text.Length; i++)
						{
							if (thirdValueBox.Text[i].Equals(currencySeparator[0]))
							{
								e.Handled = true;
								break;
							}
						}
					}
					else if (e.KeyChar == 8)
					{
						e.Handled = false;
					}
					else
						e.Handled = true;
				}

				if (!e.Handled)
				{
					if (thirdValueBox.Text == "0" && thirdValueBox.SelectionStart == 0
						&& (e.KeyChar == '.' || e.KeyChar == ','))
					{
						thirdValueBox.Text = "0" + currencySeparator + "0";
						thirdValueBox.SelectionStart = 2;
						e.Handled = true;
					}
					else if (thirdValueBox.Text == "0" && thirdValueBox.SelectionStart == 1
						&& char.IsDigit(e.KeyChar))
						thirdValueBox.Text = "";
						else 
						{
							if ((e.KeyChar == '.' || e.KeyChar == ',') && thirdValueBox.Text.Equals(""))
							{
								thirdValueBox.Text = "0" + currencySeparator;
								thirdValueBox.SelectionStart = 2;
								e.Handled = true;
							}
							else if (e.KeyChar == '.' || e.KeyChar == ',')
							{
								string before, after;
								if (thirdValueBox.SelectionStart == 0)
									before = "0" + thirdValueBox.Text.Substring(0,thirdValueBox.SelectionStart);
								else
									before = thirdValueBox.Text.Substring(0,thirdValueBox.SelectionStart);
									
								after = thirdValueBox.Text.Substring(thirdValueBox.SelectionStart);
								
								thirdValueBox.Text = before + currencySeparator + after;
								thirdValueBox.SelectionStart = before.Length + 1;
								e.Handled = true;
							}
						
						}
				}
			}
		}
		
		/// <summary>
		/// When the soft input panel appears, the auto-scrolling background panel shrinks by the
		/// input panel's height so its content can be scrolled into view; when the input panel
		/// hides, the height is restored. For example, 268 becomes 188 for an input panel 80 high.
		/// </summary>
		private void sip_EnabledChanged(object sender, EventArgs e)
        {
            if (!sip.Enabled)
            	backgrpanel.Height += sip.Bounds.Height;
            if (sip.Enabled)
				backgrpanel.Height -= sip.Bounds.Height;
        }
        

		#region Windows Form Designer generated code

		/// <summary>
		/// Designer layout. The KeyPress filters and menu clicks are wired here; the TextChanged
		/// handlers are attached in the constructor. The three currency menu items show " " until
		/// makeMenu names them.
		/// </summary>
		private void InitializeComponent()
		{
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menufirstValue = new System.Windows.Forms.MenuItem();
            this.menusecondValue = new System.Windows.Forms.MenuItem();
            this.menuthirdValue = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.menuItem9 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.backgrpanel = new System.Windows.Forms.Panel();
            this.statuspanel = new System.Windows.Forms.Panel();
            this.statuslabel = new System.Windows.Forms.Label();
            this.calculatepanel = new System.Windows.Forms.Panel();
            this.calculatelabel = new System.Windows.Forms.Label();
            this.thirdValueBox = new System.Windows.Forms.TextBox();
            this.secondValueBox = new System.Windows.Forms.TextBox();
            this.firstValueBox = new System.Windows.Forms.TextBox();
            this.thirdValue = new System.Windows.Forms.Label();
            this.secondValue = new System.Windows.Forms.Label();
            this.firstValue = new System.Windows.Forms.Label();
            this.ratespanel = new System.Windows.Forms.Panel();
            this.title = new System.Windows.Forms.Label();
            this.secondRate = new LORROLIO.UIControls.CurrencyPanel();
            this.firstRate = new LORROLIO.UIControls.CurrencyPanel();
            this.sip = new Microsoft.WindowsCE.Forms.InputPanel();
            this.backgrpanel.SuspendLayout();
            this.statuspanel.SuspendLayout();
            this.calculatepanel.SuspendLayout();
            this.ratespanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem2);
            // 
            // menuItem1
            // 
            this.menuItem1.MenuItems.Add(this.menufirstValue);
            this.menuItem1.MenuItems.Add(this.menusecondValue);
            this.menuItem1.MenuItems.Add(this.menuthirdValue);
            this.menuItem1.MenuItems.Add(this.menuItem6);
            this.menuItem1.MenuItems.Add(this.menuItem7);
            this.menuItem1.MenuItems.Add(this.menuItem8);
            this.menuItem1.MenuItems.Add(this.menuItem9);
            this.menuItem1.Text = "Меню";
            // 
            // menufirstValue
            // 
            this.menufirstValue.Text = " ";
            this.menufirstValue.Click += new System.EventHandler(this.menufirstValueClick);
            // 
            // menusecondValue
            // 
            this.menusecondValue.Text = " ";
            this.menusecondValue.Click += new System.EventHandler(this.menusecondValueClick);
            // 
            // menuthirdValue
            // 
            this.menuthirdValue.Text = " ";
            this.menuthirdValue.Click += new System.EventHandler(this.menuthirdValueClick);
            // 
            // menuItem6
            // 
            this.menuItem6.Text = "-";
            // 
            // menuItem7
            // 
            this.menuItem7.Text = "Обновить";
            this.menuItem7.Click += new System.EventHandler(this.updateRates);
            // 
            // menuItem8
            // 
            this.menuItem8.Text = "-";
            // 
            // menuItem9
            // 
            this.menuItem9.Text = "Выйти";
            this.menuItem9.Click += new System.EventHandler(this.close);
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "Назад";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // backgrpanel
            // 
            this.backgrpanel.AutoScroll = true;
            this.backgrpanel.Controls.Add(this.statuspanel);
            this.backgrpanel.Controls.Add(this.calculatepanel);
            this.backgrpanel.Controls.Add(this.ratespanel);
            this.backgrpanel.Location = new System.Drawing.Point(0, 12);
            this.backgrpanel.Name = "backgrpanel";
            this.backgrpanel.Size = new System.Drawing.Size(240, 256);
            // 
            // statuspanel
            // 
            this.statuspanel.Controls.Add(this.statuslabel);
            this.statuspanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.statuspanel.Location = new System.Drawing.Point(0, 195);
            this.statuspanel.Name = "statuspanel";
            this.statuspanel.Size = new System.Drawing.Size(240, 50);
            // 
            // statuslabel
            // 
            this.statuslabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.statuslabel.Location = new System.Drawing.Point(4, 3);
            this.statuslabel.Name = "statuslabel";
            this.statuslabel.Size = new System.Drawing.Size(215, 38);
            // 
            // calculatepanel
            // 
            this.calculatepanel.Controls.Add(this.calculatelabel);
            this.calculatepanel.Controls.Add(this.thirdValueBox);
            this.calculatepanel.Controls.Add(this.secondValueBox);
            this.calculatepanel.Controls.Add(this.firstValueBox);
            this.calculatepanel.Controls.Add(this.thirdValue);
            this.calculatepanel.Controls.Add(this.secondValue);
            this.calculatepanel.Controls.Add(this.firstValue);
            this.calculatepanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.calculatepanel.Location = new System.Drawing.Point(0, 88);
            this.calculatepanel.Name = "calculatepanel";
            this.calculatepanel.Size = new System.Drawing.Size(240, 107);
            // 
            // calculatelabel
            // 
            this.calculatelabel.Location = new System.Drawing.Point(73, 3);
            this.calculatelabel.Name = "calculatelabel";
            this.calculatelabel.Size = new System.Drawing.Size(100, 20);
            this.calculatelabel.Text = "Калькулятор";
            // 
            // thirdValueBox
            // 
            this.thirdValueBox.Location = new System.Drawing.Point(57, 80);
            this.thirdValueBox.Name = "thirdValueBox";
            this.thirdValueBox.Size = new System.Drawing.Size(162, 21);
            this.thirdValueBox.TabIndex = 12;
            this.thirdValueBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.enterCur3);
            // 
            // secondValueBox
            // 
            this.secondValueBox.Location = new System.Drawing.Point(57, 53);
            this.secondValueBox.Name = "secondValueBox";
            this.secondValueBox.Size = new System.Drawing.Size(162, 21);
            this.secondValueBox.TabIndex = 11;
            this.secondValueBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.enterCur2);
            // 
            // firstValueBox
            // 
            this.firstValueBox.Location = new System.Drawing.Point(57, 26);
            this.firstValueBox.Name = "firstValueBox";
            this.firstValueBox.Size = new System.Drawing.Size(162, 21);
            this.firstValueBox.TabIndex = 10;
            this.firstValueBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.enterCur1);
            // 
            // thirdValue
            // 
            this.thirdValue.Location = new System.Drawing.Point(4, 82);
            this.thirdValue.Name = "thirdValue";
            this.thirdValue.Size = new System.Drawing.Size(43, 20);
            // 
            // secondValue
            // 
            this.secondValue.Location = new System.Drawing.Point(4, 55);
            this.secondValue.Name = "secondValue";
            this.secondValue.Size = new System.Drawing.Size(43, 20);
            // 
            // firstValue
            // 
            this.firstValue.Location = new System.Drawing.Point(4, 28);
            this.firstValue.Name = "firstValue";
            this.firstValue.Size = new System.Drawing.Size(43, 21);
            // 
            // ratespanel
            // 
            this.ratespanel.Controls.Add(this.title);
            this.ratespanel.Controls.Add(this.secondRate);
            this.ratespanel.Controls.Add(this.firstRate);
            this.ratespanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.ratespanel.Location = new System.Drawing.Point(0, 0);
            this.ratespanel.Name = "ratespanel";
            this.ratespanel.Size = new System.Drawing.Size(240, 88);
            // 
            // title
            // 
            this.title.Location = new System.Drawing.Point(21, 0);
            this.title.Name = "title";
            this.title.Size = new System.Drawing.Size(185, 20);
            // 
            // secondRate
            // 
            this.secondRate.Location = new System.Drawing.Point(0, 52);
            this.secondRate.Name = "secondRate";
            this.secondRate.Size = new System.Drawing.Size(237, 25);
            // 
            // firstRate
            // 
            this.firstRate.Location = new System.Drawing.Point(0, 27);
            this.firstRate.Name = "firstRate";
            this.firstRate.Size = new System.Drawing.Size(237, 25);
            // 
            // sip
            // 
            this.sip.EnabledChanged += new System.EventHandler(this.sip_EnabledChanged);
            //
            // CurrencyForm
            //
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.backgrpanel);
            this.Menu = mainMenu1;
            this.MinimizeBox = false;
            this.Name = "CurrencyForm";            
            this.Text = "Валюты";
            this.backgrpanel.ResumeLayout(false);
            this.statuspanel.ResumeLayout(false);
            this.calculatepanel.ResumeLayout(false);
            this.ratespanel.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		#endregion

		private MainMenu mainMenu1;
		private MenuItem menuItem1;
		private MenuItem menuItem2;
		private Panel backgrpanel;
		private Panel statuspanel;
		private Panel calculatepanel;
		private Panel ratespanel;
		private Label statuslabel;
		private Label calculatelabel;
		private TextBox thirdValueBox;
		private TextBox secondValueBox;
		private TextBox firstValueBox;
		private Label thirdValue;
		private Label secondValue;
		private Label firstValue;
		private Label title;
		private CurrencyPanel secondRate;
		private CurrencyPanel firstRate;
		private MenuItem menufirstValue;
		private MenuItem menusecondValue;
		private MenuItem menuthirdValue;
		private MenuItem menuItem6;
		private MenuItem menuItem7;
		private MenuItem menuItem8;
		private MenuItem menuItem9;
		/// <summary>
		/// Its EnabledChanged handler is attached in InitializeComponent and removed in OnClosing.
		/// </summary>
		private InputPanel sip;
   	}
}
