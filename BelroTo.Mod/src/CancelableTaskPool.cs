/*
 * Runs queued actions one at a time on a single background thread and returns ids that can cancel
 * or await them. Task objects are allocated in blocks of 256 and recycled through a free list.
 * Start takes a free task, bumps its sequence, queues it and releases the semaphore once. The
 * worker takes one waiting task per semaphore count, runs it unless canceled, signals its event
 * and puts it back on the free list. The sequence stored in an id detects reuse, so Cancel and
 * Wait reject an id whose slot has since been reissued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BelroTo.Mod
{
    class CancelableTask
    {
        public CancelableTaskId id;
        public bool canceled;
        public Action function;
        /// <summary>
        /// Reset on each Start and set by the worker once the run finishes or is skipped, so Wait
        /// blocks only until this run is done.
        /// </summary>
        public ManualResetEvent resetEvent = new ManualResetEvent(false);
    }



    class CancelableTaskPool
    {
        const int TASK_BLOCK_SIZE = 256;

        public static CancelableTaskPool Instance;

        public int ThreadId
        {
            get
            {
                return mThread.ManagedThreadId;
            }
        }

        /// <summary>
        /// Indexed by blockIndex, then chunkIndex, so Cancel and Wait can find a task from its id
        /// alone.
        /// </summary>
        List<CancelableTask[]> mTaskBlocks = new List<CancelableTask[]>();

        LinkedList<CancelableTask> mWaitingTasks = new LinkedList<CancelableTask>();
        LinkedList<CancelableTask> mFreeTasks = new LinkedList<CancelableTask>();

        private bool mStopping;
        Thread mThread;
        object mWaitingLock = new object();
        object mFreeLock = new object();

        Semaphore mSemaphore = new Semaphore(0, int.MaxValue);


        public CancelableTaskPool()
        {
            Grow();

            mThread = new Thread(ThreadLoop);
            mThread.Start();
         }

        public void Shutdown()
        {
            mStopping = true;

            // Wakes the worker if it is blocked on the semaphore, so it sees mStopping and
            // returns; queued tasks that have not started are dropped.
            mSemaphore.Release();

            mThread.Join();



            mTaskBlocks.Clear();

            lock (mWaitingLock)
                mWaitingTasks.Clear();

            lock (mFreeLock)
                mFreeTasks.Clear();
        }

        public CancelableTaskId Start(Action function)
        {
            CancelableTask task;

            // A task whose sequence has reached UInt32.MaxValue is taken off the free list and not
            // put back, so it is retired instead of wrapping to 0 and looking never started.
            do
            {
                lock (mFreeLock)
                {
                    if (mFreeTasks.Count == 0)
                        Grow();

                    task = mFreeTasks.First();
                    mFreeTasks.RemoveFirst();
                }
            }
            while (task.id.sequence == UInt32.MaxValue);

            // The first start of a fresh task gives sequence 1, so ids returned by Start never
            // carry 0.
            task.id.sequence++;

            // Reset cancel flag and function
            task.canceled = false;
            task.function = function;
            task.resetEvent.Reset();

            // Add to waiting tasks
            lock (mWaitingLock)
            {
                mWaitingTasks.AddLast(task);
            }


            mSemaphore.Release();

            return task.id;
        }

        public bool Cancel(CancelableTaskId id)
        {
            if (id.sequence == 0)
                return false;

            var task = mTaskBlocks[id.blockIndex][id.chunkIndex];


            // A different sequence means the slot was reused after this id was issued.
            if (task.id.sequence != id.sequence)
                return false;

            // Only prevents the run if the worker has not dequeued the task yet; a function
            // already running is not interrupted.
            task.canceled = true;

            return true;
        }

        public bool Wait(CancelableTaskId id)
        {
            if (id.sequence == 0)
                return false;

            var task = mTaskBlocks[id.blockIndex][id.chunkIndex];

            if (task.id.sequence != id.sequence)
                return false;

            task.resetEvent.WaitOne();

            return true;
        }


        void Grow()
        {
            var block = new CancelableTask[TASK_BLOCK_SIZE];

            for (int i = 0; i < TASK_BLOCK_SIZE; ++i)
            {
                var task = new CancelableTask();

                task.id.sequence = 0;
                task.id.blockIndex = mTaskBlocks.Count;
                // With 256 slots per block, the indexes 0 to 255 fit in a byte.
                task.id.chunkIndex = (byte)i;

                mFreeTasks.AddLast(task);

                block[i] = task;
            }

            mTaskBlocks.Add(block);
        }

        void ThreadLoop()
        {
            while (!mStopping)
            {
                mSemaphore.WaitOne();

                if (mStopping)
                    return;

                CancelableTask task;

                lock (mWaitingLock)
                {
                    task = mWaitingTasks.First();
                    mWaitingTasks.RemoveFirst();
                }

                if (!task.canceled)
                {
                    // An exception from a queued function must not end the worker thread.
                    try
                    {
                        task.function();
                    }
                    catch (Exception)
                    {
                    }
                }

                // Also set for canceled tasks, so a Wait on them still returns.
                task.resetEvent.Set();

                lock (mFreeLock)
                {
                    task.function = null;

                    mFreeTasks.AddLast(task);
                }
            }
        }
    }

}
