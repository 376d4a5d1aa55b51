/*
 * Tests the property-change base classes with xUnit. They check that notifications cascade through
 * ControlledBy dependencies, that a setter reports a change only for a new value, and that
 * notifications raised on a worker thread are routed to a GUI context. Statistics supplies the
 * dependency chain, Broken depends on a name that does not exist, and UiThread is a single-thread
 * synchronization context that the last test installs as the static GuiContext. Dispose clears
 * that static after each test.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using VocomViewModel;
using Xunit;

namespace VocomViewModel.Tests
{
    public class PropertyChangeTests : IDisposable
    {
        // Count -> Sum -> Average and Count -> Label: a chain and a repeated attribute.
        class Statistics : INotifyPropertyChangedDictionaryImpl
        {
            public Statistics() { }
            /// <summary>
            /// The flags choose GUI-thread delivery and queued delivery; the last test uses (true,
            /// false) for waited delivery and (true, true) for queued delivery.
            /// </summary>
            public Statistics(bool fireOnGuiThread, bool fireAsync) : base(fireOnGuiThread, fireAsync) { }

            public int Count { get => GetValue<int>(); set => SetValue(value); }
            [ControlledBy(nameof(Count))]
            public int Sum => Count * 2;
            [ControlledBy(nameof(Sum))]
            public double Average => Sum / 2.0;
            /// <summary>
            /// Label is listed under both Count and Sum, yet the first test expects it only once
            /// for each Count change.
            /// </summary>
            [ControlledBy(nameof(Count)), ControlledBy(nameof(Sum))]
            public string Label => Count.ToString();
            public string Name { get => GetValue<string>(); set => SetValue(value); }
            /// <summary>
            /// Returns SetValue's result, which the second test expects to be true only when the
            /// stored value actually changes.
            /// </summary>
            public bool SetName(string name) => SetValue(name, nameof(Name));
            public void SetNameOnGuiThread(string name) => SafeSetValue(name, nameof(Name));
        }

        class Broken : INotifyPropertyChangedImpl
        {
            [ControlledBy("Missing")]
            public int Value => 0;
        }

        /// <summary>A UI thread of its own: runs posted and sent callbacks in order.</summary>
        sealed class UiThread : SynchronizationContext, IDisposable
        {
            /// <summary>
            /// Callbacks run one at a time on Thread, in the order they were added.
            /// </summary>
            private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
            public readonly Thread Thread;

            public UiThread()
            {
                Thread = new Thread(() =>
                {
                    // Makes this context current for any code that runs on the UI thread.
                    SetSynchronizationContext(this);
                    foreach (Action action in queue.GetConsumingEnumerable()) action();
                }) { IsBackground = true };
                Thread.Start();
            }

            public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                // Running directly when already on the UI thread avoids waiting on a queue that
                // only this same thread could drain.
                if (Thread.CurrentThread == Thread) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    // The finally block sets the event even if the callback throws, so the sending
                    // thread never waits forever.
                    queue.Add(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }

            /// <summary>
            /// Completing the collection lets the consuming loop finish once queued work is
            /// drained, so the thread ends.
            /// </summary>
            public void Dispose() => queue.CompleteAdding();
        }

        public void Dispose() => INotifyPropertyChangedImpl.GuiContext = null;

        private static List<string> Record(System.ComponentModel.INotifyPropertyChanged source)
        {
            var names = new List<string>();
            // Locked because handlers may be raised on a thread other than the test's.
            source.PropertyChanged += (s, e) => { lock (names) names.Add(e.PropertyName); };
            return names;
        }

        [Fact]
        public void ControlledPropertiesAreNotifiedThroughTheChain()
        {
            var stats = new Statistics();
            var names = Record(stats);

            stats.Count = 3;
            // Setting Count to 3 raises Sum and Label, which both depend on Count directly, and
            // then Average through Sum. Label is not raised a second time through Sum.
            Assert.Equal(new[] { "Count", "Sum", "Label", "Average" }, names);

            names.Clear();
            stats.Name = "x";
            Assert.Equal(new[] { "Name" }, names);

            // A name that is no property fails when the first instance is built.
            Assert.Throws<InvalidProgramException>(() => new Broken());
        }

        [Fact]
        public void SetValueReportsAChangeOnlyForANewValue()
        {
            var stats = new Statistics();
            var names = Record(stats);

            // Name was never set, so it reads as null and storing null raises no event.
            Assert.False(stats.SetName(null));   // unset reads as default
            Assert.True(stats.SetName("a"));
            Assert.False(stats.SetName("a"));
            Assert.True(stats.SetName(null));
            // Only the two calls that returned true raised an event.
            Assert.Equal(new[] { "Name", "Name" }, names);
        }

        [Fact]
        public void WorkerThreadNotificationsReachTheGuiThread()
        {
            using (var ui = new UiThread())
            {
                INotifyPropertyChangedImpl.GuiContext = ui;
                Thread seen = null;

                // Synchronous: raised on the GUI thread before the setter returns.
                var sync = new Statistics(true, false);
                sync.PropertyChanged += (s, e) => seen = Thread.CurrentThread;
                sync.Name = "worker";
                // The setter waited for delivery, so seen was already written on the UI thread
                // when it returned.
                Assert.Same(ui.Thread, seen);

                seen = null;
                sync.SetNameOnGuiThread("safe");
                Assert.Same(ui.Thread, seen);

                // Queued: arrives later on the GUI thread, in order.
                var async = new Statistics(true, true);
                var threads = new List<Thread>();
                var names = new List<string>();
                var all = new ManualResetEventSlim();
                async.PropertyChanged += (s, e) =>
                {
                    threads.Add(Thread.CurrentThread);
                    names.Add(e.PropertyName);
                    // Five events are expected: Name, then the four from Count's chain.
                    if (names.Count == 5) all.Set();
                };
                new Thread(() => { async.Name = "n"; async.Count = 1; }).Start();
                // Waits up to five seconds for the queued events to arrive.
                Assert.True(all.Wait(5000));
                Assert.Equal(new[] { "Name", "Count", "Sum", "Label", "Average" }, names);
                Assert.All(threads, t => Assert.Same(ui.Thread, t));
            }
        }
    }
}
