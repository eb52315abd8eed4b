/*
 * Runs a small stock market: a list of Stock objects with random names and prices, one listing and
 * price chart per stock copied from template objects, and buy and sell actions that move cash
 * through Master. The list is set by GenerateNewStocks or Initialize. InitialDraw must then run
 * before MoveAllStocks, BuyStock or SellStock, because Draw indexes the entries and charts that it
 * builds in step with the stocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LifeSim;
using SystemExtensions;

public class StockMarket : MonoBehaviour
{
    public Master master;

    //listing entry and chart, copied once per stock
    public JobEntry stockEntry;
    public SimpleUILine stockChart;
    public Transform stockList;

    /// <summary>
    /// The longest price history kept per stock, and so the most points a chart draws.
    /// </summary>
    private const int historyLength = 20;
    private List<Stock> stocks = new List<Stock>();
    private List<JobEntry> entries = new List<JobEntry>();
    private List<SimpleUILine> charts = new List<SimpleUILine>();

    public void GenerateNewStocks(int count)
    {
        stocks = new List<Stock>();
        for (int i = 0; i < count; i++)
        {
            Stock stock = new Stock();
            stock.stockName = string.Empty;
            for (int j = 0; j < 4; j++)
            {
                // Each name is four letters from A to Z, since Random.Range's int top is excluded;
                // two stocks can share a name.
                stock.stockName += (char)('A' + UnityEngine.Random.Range(0, 26));
            }
            // Each starting price is from 10 to 100, rounded to cents.
            stock.price = Math.Round(10 + UnityEngine.Random.value * 90, 2);
            stock.history.Add(stock.price);
            stocks.Add(stock);
        }
    }

    public void Initialize(List<Stock> savedStocks)
    {
        // The given list itself is kept, so the caller's list and GetCurrentStockList refer to the
        // same Stock objects.
        stocks = savedStocks;
    }

    public void InitialDraw()
    {
        // Destroying an entry also removes the chart parented under it, so the chart list only
        // needs clearing.
        foreach (JobEntry entry in entries)
        {
            Destroy(entry.gameObject);
        }
        entries.Clear();
        charts.Clear();
        for (int i = 0; i < stocks.Count; i++)
        {
            JobEntry entry = Instantiate(stockEntry, stockList);
            entry.name = stocks[i].stockName;
            entry.gameObject.SetActive(true);
            // The chart sits in its entry, so its segments (made beside it) go with the entry.
            SimpleUILine chart = Instantiate(stockChart, entry.transform);
            chart.gameObject.SetActive(true);
            entries.Add(entry);
            charts.Add(chart);
            Draw(i);
        }
    }

    private void Draw(int index)
    {
        Stock stock = stocks[index];
        entries[index].jobName.text = stock.stockName;
        entries[index].jobRate.text = "$" + stock.price.MakeString() + "\nShares: " + stock.shares;

        //the history scaled into the chart's rect
        Vector2 size = ((RectTransform)charts[index].transform).sizeDelta;
        double min = stock.history.Min();
        double max = stock.history.Max();
        // For example, a history of 10, 15, 20 in a 200 by 100 chart gives the points (0, 0),
        // (100, 50) and (200, 100); a flat history draws at mid-height, and a single price sits at
        // x = 0.
        Vector2[] points = new Vector2[stock.history.Count];
        for (int i = 0; i < points.Length; i++)
        {
            float x = points.Length > 1 ? i * size.x / (points.Length - 1) : 0;
            float y = max > min ? (float)((stock.history[i] - min) / (max - min)) * size.y : size.y / 2;
            points[i] = new Vector2(x, y);
        }
        charts[index].SetPoints(points);
    }

    public void MoveAllStocks()
    {
        for (int i = 0; i < stocks.Count; i++)
        {
            Stock stock = stocks[i];
            // Up or down by at most 10%.
            stock.price = Math.Round(stock.price * (0.9 + UnityEngine.Random.value * 0.2), 2);
            stock.history.Add(stock.price);
            // The oldest price drops off once the history passes historyLength.
            if (stock.history.Count > historyLength)
            {
                stock.history.RemoveAt(0);
            }
            Draw(i);
        }
    }

    public void BuyStock(int index)
    {
        Stock stock = stocks[index];
        // This buys exactly one share at the current price, and the price is added to paid.
        if (master.cash >= stock.price)
        {
            master.AddCash(-stock.price);
            stock.shares++;
            stock.paid += stock.price;
            Draw(index);
            master.ui.Message("Bought a share of " + stock.stockName + "!", 1);
        }
        else
        {
            master.ui.Message("Not enough cash!", 1);
        }
    }

    public void SellStock(int index)
    {
        Stock stock = stocks[index];
        if (stock.shares > 0)
        {
            // Every share is sold at once at the current price.
            double value = stock.shares * stock.price;
            // Only the profit over what was paid counts in lifetime cash.
            master.AddCashFromStockSale(value, stock.paid);
            stock.shares = 0;
            stock.paid = 0;
            Draw(index);
            master.ui.Message("Sold for $" + value.MakeString() + "!", 1);
        }
        else
        {
            master.ui.Message("You don't own any " + stock.stockName + "!", 1);
        }
    }

    public List<Stock> GetCurrentStockList()
    {
        return stocks;
    }

    public void ResetStocks()
    {
        GenerateNewStocks(5);
        InitialDraw();
    }
}
