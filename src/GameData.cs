/*
 * Caches one server data set, fetched by sending a fixed event key and parsing the reply's JSON
 * script data into T. Callers queue data or result callbacks through RequestData. A stale cache
 * sends a request and each queued callback is called once when the reply arrives, while a fresh
 * cache answers at once. On failure only result listeners are told, and data listeners stay queued
 * for the next successful load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameSparks;
using GameSparks.Api.Requests;


public class GameData<T>
{

    public string eventKey;
    private T data;
    /// <summary>
    /// True until a load succeeds, and again after ResetData or a failed load.
    /// </summary>
    private bool dirty;
    private bool waitingForResponse;
    /// <summary>
    /// Sees each parsed object before it becomes Data, and, unlike the listener lists, it is kept
    /// across loads.
    /// </summary>
    private DataCallback defaultCallback;

    private List<DataCallback> dataListeners;
    private List<ResultCallback> resultListeners;
    /// <summary>
    /// Stays 0 until the first successful load; DataManager polls it to spot new inventory loads.
    /// </summary>
    private long lastUpdate;

    public GameData(string eventKey)
    {
        dirty = true;
        dataListeners = new List<DataCallback>();
        resultListeners = new List<ResultCallback>();
        this.eventKey = eventKey;
        ResetData();
    }

    /// <summary>
    /// Keeps Data and queued callbacks. Clearing waitingForResponse lets the next RequestData send
    /// a new request even if an earlier reply is still pending.
    /// </summary>
    public void ResetData()
    {
        dirty = true;
        waitingForResponse = false;
    }

    public void RequestData(DataCallback callback)
    {
        dataListeners.Add(callback);
        RequestData();
    }

    public void RequestData(ResultCallback callback)
    {
        resultListeners.Add(callback);
        RequestData();
    }

    public void RequestData(DataCallback dataCallback, ResultCallback resultCallback)
    {
        dataListeners.Add(dataCallback);
        resultListeners.Add(resultCallback);
        RequestData();
    }

    public void RequestData()
    {
        if (dirty)
        {
            // While a request is pending, further calls only queue callbacks, which that request's
            // reply then serves.
            if (!waitingForResponse)
            {
                waitingForResponse = true;
                LoadData();
            }
        }
        else
        {
            // Data first, then a success result, in the same order as after a load.
            PublishData();
            PublishResult(true, string.Empty);
        }
    }

    public DataCallback DefaultCallback
    {
        get { return defaultCallback; }
        set { defaultCallback = value; }
    }

    private void LoadData()
    {
        new LogEventRequest().SetEventKey(eventKey).Send((response) =>
        {
            // Cleared first so a callback that calls RequestData can start a new load.
            waitingForResponse = false;
            if (!response.HasErrors)
            {
                string JSONString = response.ScriptData.JSON;

                T myObject = JsonUtility.FromJson<T>(JSONString);

                if (defaultCallback != null)
                {
                    defaultCallback(myObject);
                }

                this.Data = myObject;
                this.Dirty = false;
                this.lastUpdate = Utils.GetUnixTimeStampFromDate(DateTime.Now);
                PublishData();
                PublishResult(true, string.Empty);
            }
            else
            {
                // Data listeners are not published here, so they receive data from the next
                // successful load.
                dirty = true;
                Debug.Log("There are errors ");
                PublishResult(false,response.Errors.JSON);
            }
        });
    }

    private void PublishData()
    {
        // Swapped before calling out, so a callback that calls RequestData adds to the new list
        // and the list being iterated is not changed.
        List<DataCallback> tempCallbacks = dataListeners;
        dataListeners = new List<DataCallback>();
        foreach (DataCallback dataCallback in tempCallbacks)
        {
            dataCallback(data);
        }
    }

    private void PublishResult(bool result, string errorMsg)
    {
        // Copied and replaced so that callbacks which request again join a new list.
        List<ResultCallback> tempCallbacks = new List<ResultCallback>(resultListeners);
        resultListeners = new List<ResultCallback>();
        foreach (ResultCallback resultCallback in tempCallbacks)
        {
            // The type argument lets one handler tell which cache answered.
            resultCallback(typeof(T),result, errorMsg);
        }
    }

    public bool Dirty
    {
        get { return dirty; }
        set { dirty = value; }
    }

    public bool WaitingForResponse
    {
        get { return waitingForResponse; }
        set { waitingForResponse = value; }
    }

    public T Data
    {
        get { return data; }
        set { data = value; }
    }

    public long LastUpdate
    {
        get { return lastUpdate; }
    }

    public delegate void DataCallback(T data);
    public delegate void ResultCallback(Type type,bool result, string errorMsg);
}
