using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.WindowsCE.Forms;
using System.Collections.Generic;

using LORROLIO.Models;
using LORROLIO.Utils;
using LORROLIO.Util;
using LORROLIO.Services;
using LORROLIO.UIControls;
using LORROLIO.UIControls.FluidItems;
using LORROLIO.UIControls.FluidTemplates;

using Fluid.Controls;

namespace LORROLIO.Forms
{
    /// <summary>
    /// Форма выбора валюты с помощью Fluid UI компонент
    /// </summary>
    public partial class CurrencySelectionForm : LorrolioForm
    {
        /// <summary>
        /// Passed on to changeCurrencyAsync together with both symbols.
        /// </summary>
        private int m_position;

        private ControlsProperties properties = ControlsProperties.getInstance();

        /// <summary>
        /// Fluid компонента для отоюражения списка моделей
        /// </summary>
        private Fluid.Controls.FluidListBox m_list = null;

        /// <summary>
        /// Список елементов Компоненты FluidListBox
        /// </summary>
        private List<ChannelItem> items = null;

        private string m_currecySymbol = null;

        /// <summary>
        /// Объект отображает список валют
        /// </summary>
        private LORROLIO.Services.SimpleDelegate getCurrencyListDelegate = null;
        private LORROLIO.Services.SimpleDelegate itemSelectedDelegate = null;


        /// <summary>
        /// Service that provides the ability get and set currensies.
        /// </summary>
        private LORROLIO.Services.CurrencyService curService =
                                        LORROLIO.Services.CurrencyService.getInstance();


        /// <summary>
        /// Конструктор формы. Инициализация необходимых переменных
        /// </summary>
        /// <param name="currencySymbol"></param>
        /// <param name="position"></param>
        public CurrencySelectionForm(string currencySymbol, int position)
            : base(NO_ADVERTISING)
        {
            InitializeComponent();

            ReinitializeControls();

            // Init items
            items = new List<ChannelItem>();

            // Create the Fluid control
            Rectangle w = WorkingArea;
            // The list fills the working area, and host is moved to the same top so the two line
            // up.
            m_list = new FluidListBox(w.X, w.Y, w.Width, w.Height);
            host.Top = w.Y;
            m_list.ItemTemplate = new ChannelTemplate();
            m_list.ItemClick += new EventHandler<Fluid.Controls.ListBoxItemEventArgs>(list_Click);
            
            m_list.applyTheme(ControlsProperties.getInstance());

            host.Add(m_list);            

            // init with empty models
            m_list.DataSource = new List<ChannelItem>();
            
            m_currecySymbol = currencySymbol;
            m_position = position;

            // Delegate per l'aggiornamento delle valute
            getCurrencyListDelegate = new LORROLIO.Services.SimpleDelegate(showCurrencies);
            itemSelectedDelegate = new LORROLIO.Services.SimpleDelegate(close);

            // The service is shared, so these handlers stay attached until OnClosing removes them.
            curService.onCurrencyListUpdated += CurrencyListUpdated;
            curService.onCurrencyRateUpdated += ItemSelected;
            
            // When getCurrencyList returns null, the list stays empty until the service raises
            // onCurrencyListUpdated.
            showCurrencies();
        }
        /// <summary>
        /// Handler вызывается по окончании обновления списка валют
        /// </summary>        
        private void CurrencyListUpdated(object sender)
        {
            // Invoke runs showCurrencies on the thread that owns the form, which is required for
            // touching its controls when the event is raised from another thread.
            this.Invoke(getCurrencyListDelegate);
        }
        private void ItemSelected(object sender)
        {
            // A finished rate change closes the form; close goes through Invoke for the same
            // reason.
            this.Invoke(itemSelectedDelegate);
        }

        /// <summary>
        /// Lists every currency except the one being replaced. RUR is added at the top by hand
        /// unless it is the current symbol. The list is emptied first, so a repeated update does
        /// not list a currency twice.
        /// </summary>
        private void showCurrencies()
        {           
            Currency[] curs = curService.getCurrencyList();

            if (curs == null) return;

            items.Clear();

            if (!m_currecySymbol.Equals("RUR"))
            {
                items.Add(new ChannelItem(properties.CurrencyIcon, "RUR  Российский рубль", "RUR"));
            }
            for (int i = 0; i < curs.Length; i++)
            {
                if(!curs[i].symbol.Equals(m_currecySymbol))
                    items.Add(new ChannelItem(properties.CurrencyIcon, curs[i].symbol + "  " + curs[i].title, curs[i].symbol));
            }

            m_list.DataSource = items;
        }

        /// <summary>
        /// Выбор валюты
        /// </summary>
        private void list_Click(object sendr, ListBoxItemEventArgs e)
        {
            if (e.Item != null)
            {
                // Data holds the symbol; the caption is the symbol plus the title and is only for
                // display.
                Object obj = ((ChannelItem)e.Item).Data;
                if (obj != null && obj is string)
                {                    
                    string click = (string)obj;
                    
                    LORROLIO.Services.CurrencyService.getInstance().changeCurrencyAsync(m_currecySymbol, click, m_position);

                    // After one choice, both ways of choosing are detached so that a second change
                    // cannot start while the first runs. The form closes on onCurrencyRateUpdated.
                    m_list.ItemClick -= new EventHandler<ListBoxItemEventArgs>(list_Click);
                    menuChoose.Click -= new EventHandler(menuChoose_Click);
                }
            }
        }

        /// <summary>
        /// Завершение работы формы
        /// </summary>
        private void close()
        {
            Close();
        }

        /// <summary>
        /// Обработчик закрытия формы. Необходимо для "отцепления" handler-а от события
        /// обновления списка моделей, что бы при обновлении списка моделей
        /// после закрытия формы крах не происходил
        /// </summary>        
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            curService.onCurrencyListUpdated -= CurrencyListUpdated;
            curService.onCurrencyRateUpdated -= ItemSelected;
            m_list.ItemClick -= new EventHandler<ListBoxItemEventArgs>(list_Click);
            menuChoose.Click -= new EventHandler(menuChoose_Click);

            base.OnClosing(e);
        }

        /// <summary>
        /// Обработчик пнопки "Назад"
        /// </summary>
        private void menuBack_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Обработчик пнопки "Выбрать"
        /// </summary>
        private void menuChoose_Click(object sender, EventArgs e)
        {
            if (items.Count > 0 && m_list.SelectedItemIndex >= 0)
            {
                // SelectedItemIndex indexes items directly, which holds because items is the list
                // given to DataSource.
                Object obj = items[m_list.SelectedItemIndex].Data;
                if (obj != null && obj is string)
                {
                    string click = (string)obj;

                    LORROLIO.Services.CurrencyService.getInstance().changeCurrencyAsync(m_currecySymbol, click, m_position);

                    m_list.ItemClick -= new EventHandler<ListBoxItemEventArgs>(list_Click);
                    menuChoose.Click -= new EventHandler(menuChoose_Click);
                }
            }
        }        
    }
}
