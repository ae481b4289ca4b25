/*
 * Checks the currency form, the selection form and CurrencyService against the test server and the
 * SQLite storage. It covers when rates are refreshed on opening, how the calculator converts
 * between three currencies and filters keys, and how a chosen currency replaces one position of
 * the user's three. Tests write rates directly through CurrencyStorage. The lastUpdate that Rate
 * sets decides whether opening the form refreshes them.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Fluid.Controls;
using LORROLIO.Forms;
using LORROLIO.Models;
using LORROLIO.Services;
using LORROLIO.Storage;
using LORROLIO.UIControls;
using LORROLIO.UIControls.FluidItems;

namespace LORROLIO.Tests
{
    [Collection("Server")]
    public class CurrencyTests
    {
        CurrencyService svc = CurrencyService.getInstance();

        public CurrencyTests(ServerFixture fixture) { }

        /// <summary>
        /// CurrencyRate takes (symbol, rate, date, nominal), not the helper's order. lastUpdate is
        /// set to now, so stored rates count as updated today whatever date they carry.
        /// </summary>
        static CurrencyRate Rate(string symbol, float rate, float nominal, DateTime date)
        {
            CurrencyRate r = new CurrencyRate(symbol, rate, date, nominal);
            r.lastUpdate = DateTime.Now;
            return r;
        }

        static string Symbols(CurrencyRate[] rates)
        {
            return String.Join(",", rates.Select(r => r.symbol).ToArray());
        }

        [Fact]
        public void OpeningRefreshesStaleRatesAndMenuUpdateRefreshesAgain()
        {
            // Even with the table emptied, the service still reports RUR, USD and EUR, none of
            // them updated yet.
            using (SqlCeConnection conn = SqlCeHelper.getConnection())
            {
                conn.Open();
                new SqlCeCommand("DELETE FROM currencies", conn).ExecuteNonQuery();
            }
            Assert.Equal("RUR,USD,EUR", Symbols(svc.getMyCurrencies()));

            // Never updated: opening starts the refresh and then shows the rates' date.
            string today = "Курсы на " + DateTime.Today.ToString("dd.MM.yyyy");
            CurrencyForm form = null;
            Ui.Run(svc, () => { form = new CurrencyForm(); form.Show(); }, () => Ui.Field<Label>(form, "title").Text == today);
            CurrencyRate[] rates = svc.getMyCurrencies();
            Assert.Equal("RUR,USD,EUR", Symbols(rates));
            Assert.Equal(1f, rates[0].rate);
            Assert.True(rates[1].rate > 0 && rates[2].rate > 0);
            Assert.EndsWith("Курсы установлены ЦБ РФ", Ui.Field<Label>(form, "statuslabel").Text);
            Label rateLabel = Ui.Field<Label>(Ui.Field<CurrencyPanel>(form, "firstRate"), "ratelabel");
            // The rate label begins with the nominal and symbol, for example 1USD, and ends with
            // the rouble symbol.
            Assert.StartsWith((int)rates[1].nominal + "USD = ", rateLabel.Text);
            Assert.EndsWith(" RUR", rateLabel.Text);
            form.Close();

            // Updated within the day: no refresh on opening; Меню → Обновить brings the new date.
            DateTime old = new DateTime(2000, 1, 1);
            // These rates carry the date 01.01.2000 but were updated now, so the title shows that
            // date. The assert below then checks that the refresh replaced the stored USD rate of
            // 50.
            CurrencyStorage.saveCurrencyRates(new[] { Rate("RUR", 1, 1, old), Rate("USD", 50, 1, old), Rate("EUR", 60, 1, old) });
            form = new CurrencyForm();
            form.Show();
            Assert.Equal("Курсы на 01.01.2000", Ui.Field<Label>(form, "title").Text);
            Ui.Run(svc, () => Ui.Call(form, "updateRates", null, EventArgs.Empty), () => Ui.Field<Label>(form, "title").Text == today);
            Assert.NotEqual(50f, svc.getMyCurrencies()[1].rate);
            form.Close();
        }

        [Fact]
        public void CalculatorConvertsByRatePerNominalAgainstTheRouble()
        {
            // Rates are per nominal: 90 RUR per USD and 60 RUR per 100 JPY, that is 0.6 per yen.
            // 100 in the first box gives 100 / 90 = 1.1111 USD and 100 / 0.6 = 166.6667 JPY. The
            // expected texts come from decimal.ToString, so they follow the current culture's
            // separator.
            CurrencyStorage.saveCurrencyRates(new[] {
                Rate("RUR", 1, 1, DateTime.Today), Rate("USD", 90, 1, DateTime.Today), Rate("JPY", 60, 100, DateTime.Today) });
            CurrencyForm form = new CurrencyForm();
            form.Show();
            TextBox first = Ui.Field<TextBox>(form, "firstValueBox");
            TextBox second = Ui.Field<TextBox>(form, "secondValueBox");
            TextBox third = Ui.Field<TextBox>(form, "thirdValueBox");

            first.Text = "100";
            Assert.Equal(1.1111m.ToString(), second.Text);
            Assert.Equal(166.6667m.ToString(), third.Text);
            Label jpy = Ui.Field<Label>(Ui.Field<CurrencyPanel>(form, "secondRate"), "ratelabel");
            Assert.Equal("100JPY = " + 60f.ToString("F4") + " RUR", jpy.Text);

            // A letter is ignored, a second separator refused.
            KeyPressEventArgs letter = new KeyPressEventArgs('a');
            Ui.Call(form, "enterCur2", second, letter);
            // Handled set to true means the key press is dropped.
            Assert.True(letter.Handled);
            second.Text = 1.5m.ToString();
            KeyPressEventArgs separator = new KeyPressEventArgs('.');
            Ui.Call(form, "enterCur2", second, separator);
            Assert.True(separator.Handled);
            // 1.5 USD × 90 = 135 RUR in the first box.
            Assert.Equal(135m.ToString(), first.Text);
            // A pasted second separator is dropped.
            string sep = System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator;
            // With the culture's separator, 1,5,0 is kept as 1,50, which is still 1.5 USD, so the
            // first box stays 135.
            second.Text = "1" + sep + "5" + sep + "0";
            Assert.Equal("1" + sep + "50", second.Text);
            Assert.Equal(135m.ToString(), first.Text);
            form.Close();

            // A rate not loaded yet (zero) gives 0, not an infinite cross rate.
            CurrencyStorage.saveCurrencyRates(new[] {
                Rate("RUR", 1, 1, DateTime.Today), Rate("USD", 0, 1, DateTime.Today), Rate("JPY", 60, 100, DateTime.Today) });
            form = new CurrencyForm();
            form.Show();
            Ui.Field<TextBox>(form, "firstValueBox").Text = "100";
            Assert.Equal("0", Ui.Field<TextBox>(form, "secondValueBox").Text);
            form.Close();
        }

        [Fact]
        public void ChosenCurrencyReplacesOnlyItsPosition()
        {
            CurrencyStorage.saveCurrencyRates(new[] {
                Rate("RUR", 1, 1, DateTime.Today), Rate("USD", 90, 1, DateTime.Today), Rate("EUR", 100, 1, DateTime.Today) });

            // The list arrives for the selection form: the rouble first, the replaced symbol left out.
            CurrencySelectionForm selection = null;
            // The selection form is opened to replace USD at position 1. Its list comes from the
            // service asynchronously, so the test waits until items is filled.
            Ui.Run(svc, () => { selection = new CurrencySelectionForm("USD", 1); selection.Show(); },
                () => Ui.Field<List<ChannelItem>>(selection, "items").Count > 0);
            List<ChannelItem> items = Ui.Field<List<ChannelItem>>(selection, "items");
            Assert.Equal("RUR", items[0].Data);
            Assert.DoesNotContain(items, i => (string)i.Data == "USD");
            // The list arriving again (it may come while the form is made) is not added twice.
            int count = items.Count;
            // Raising the list event again, through a private member of the service, makes the
            // list arrive twice. The count must not change.
            Ui.Call(svc, "RaiseCurrencyListUpdated");
            Assert.Equal(count, items.Count);

            // The pick is neither RUR nor EUR, and USD is not in the list. The symbols after the
            // click therefore show clearly that only position 1 changed, while EUR kept its stored
            // rate of 100.
            ChannelItem pick = items.First(i => (string)i.Data != "RUR" && (string)i.Data != "EUR");
            Ui.Run(svc, () => Ui.Call(selection, "list_Click", null, new ListBoxItemEventArgs(pick, items.IndexOf(pick))),
                () => selection.IsDisposed || !selection.Visible);
            CurrencyRate[] rates = svc.getMyCurrencies();
            Assert.Equal("RUR," + pick.Data + ",EUR", Symbols(rates));
            Assert.True(rates[1].rate > 0);
            Assert.Equal(100f, rates[2].rate);

            // The rouble taken in as the base needs no rate: 1 per 1.
            bool changed = false;
            FeedsChangedHandler h = s => changed = true;
            svc.onCurrencyRateUpdated += h;
            // After this change RUR appears twice in the three positions. The handler is removed
            // in finally so the singleton service keeps no listener after the test.
            try { Ui.Run(svc, () => svc.changeCurrencyAsync("EUR", "RUR", 2), () => changed); }
            finally { svc.onCurrencyRateUpdated -= h; }
            rates = svc.getMyCurrencies();
            Assert.Equal("RUR," + pick.Data + ",RUR", Symbols(rates));
            Assert.Equal(1f, rates[2].rate);
            Assert.Equal(1f, rates[2].nominal);
        }
    }
}
