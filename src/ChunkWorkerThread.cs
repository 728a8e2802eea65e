using System;
using System.Threading;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Polls a flag and runs the given function once each time Start is set true.
/// </summary>
public class ChunkWorkerThread
{
    public delegate void ThreadFunc();
    private BlockTerrain mTerrain;
    public int mIndex;
    Thread mThread;
    bool mRunning;
    public bool start;
    ThreadFunc mFunc;
    
    public List<Exception> exceptions = new List<Exception>();


    public ChunkWorkerThread(int index, ThreadFunc func)
    {
        mIndex = index;
        mRunning = true;
        mFunc = func;
        
        // Set before the thread starts so Run cannot see a stale true.
        Start = false;
        
        mThread = new Thread(Run);
        mThread.Start();
    }
    
    private object lockObj = new object();
    
    /// <summary>
    /// The lock lets the main thread and the worker read and write the flag without racing.
    /// </summary>
    public bool Start
    {
        get
        {
            lock (lockObj)
            {
                return start;
            }
        }
        set
        {
            lock (lockObj)
            {
                start = value;
            }
        }
    }
    
    public bool Running
    {
        get 
        {
            lock (lockObj)
            {
                return mRunning;
            }
        }
        set
        {
            lock (lockObj)
            {
                mRunning = value;
            }
        }
    }
    
    public static void Sleep(int ms)
    {
        Thread.Sleep(ms);
    }
    
    public void Run()
    {
        while (Running)
        {
            try
            {
                if (this.Start)
                {
                    mFunc();
                    // Cleared only after mFunc returns, so a caller reading false knows the work
                    // has finished; if mFunc throws, the handler below clears it as well.
                    this.Start = false;
                }
                else
                {
                    // Short sleep keeps the idle poll from spinning a full core.
                    Thread.Sleep(2);
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed so one failure does not end the thread; setting Running
                // false is the only exit. The failed run counts as finished.
                Debug.LogException(ex);
                this.Start = false;
            }
        }
        
        Debug.Log("Thread ("+mIndex+") Exit");
    }
}
