/*
 * Checks the core building blocks: the priority queue against a sorted reference, grid storage by
 * coordinates, a fixed-size object pool, clamp bounds, parameter mapping on interaction sequences,
 * and a threaded system's start and stop cycle. Each fact builds its own objects, so no state
 * passes between facts. Only the threaded fact depends on timing: it uses sleeps to let the worker
 * thread run and then wind down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dalnorex;
using Dalnorex.Core;
using Dalnorex.Interactions;
using Dalnorex.Math;
using Xunit;

namespace Tests.Dalnorex
{
    public class CoreTests
    {
        [Fact]
        public void PriorityQueueDrainsInSortedOrder()
        {
            // The fixed seed 5 makes all 200 random runs repeat identically, so a failing run can
            // be reproduced.
            var random = new Random(5);
            for (int run = 0; run < 200; run++)
            {
                var queue = new PriorityQueue<int>(16, run);
                // Each run draws between 1 and 15 values in 0..99, so duplicates and near-empty
                // queues both occur.
                var values = Enumerable.Range(0, 1 + random.Next(15)).Select(_ => random.Next(100)).ToList();
                var drained = new List<int>();
                // Inserts are interleaved with extractions, as an event queue sees them.
                foreach (var value in values)
                {
                    queue.Insert(value);
                    // About one insert in three is followed by an extraction. The final comparison
                    // sorts both sides, so it checks that nothing is lost or duplicated, not the
                    // order of the interleaved extractions.
                    if (random.Next(3) == 0) drained.Add(queue.ExtractMin());
                }
                while (!queue.Empty) drained.Add(queue.ExtractMin());
                Assert.Equal(values.OrderBy(v => v), drained.OrderBy(v => v));
            }
            var sorted = new PriorityQueue<int>(8, 1);
            // Eight values, with 55 repeated, fill the queue built with 8. They must come out in
            // ascending order with both 55s kept.
            foreach (var v in new[] { 81, 76, 55, 20, 55, 90, 44, 97 }) sorted.Insert(v);
            Assert.Equal(new[] { 20, 44, 55, 55, 76, 81, 90, 97 }, Enumerable.Range(0, 8).Select(_ => sorted.ExtractMin()));
            // Once the queue is drained, a further extraction throws InvalidOperationException
            // instead of returning a default.
            Assert.Throws<InvalidOperationException>(() => sorted.ExtractMin());
        }

        [Fact]
        public void PriorityQueueHoldsItsFullCapacity()
        {
            var queue = new PriorityQueue<int>(4, 3);
            // Four inserts fill the queue built with 4 exactly, so the last slot must be usable.
            foreach (var v in new[] { 5, 3, 8, 1 }) queue.Insert(v);
            Assert.Equal(new[] { 1, 3, 5, 8 }, Enumerable.Range(0, 4).Select(_ => queue.ExtractMin()));
        }

        [Fact]
        public void GridsStoreByCoordinates()
        {
            var grid = new Array3D<int>(4, 3, 2);
            // Set takes the coordinates first and the value last. The cell must read back the same
            // through the integer overload of Get and through the IntVector3 overload.
            grid.Set(1, 2, 1, 7);
            Assert.Equal(7, grid.Get(1, 2, 1));
            Assert.Equal(7, grid.Get(new IntVector3(1, 2, 1)));
            var flat = new Array2D<string>(3, 2);
            flat.Set(2, 1, "z");
            Assert.Equal("z", flat.Get(2, 1));
        }

        [Fact]
        public void ZeroDepthGridReadsTheSameCellByEitherCall()
        {
            // A grid with depth 0 is still written and read at z = 0 here, and both Get overloads
            // must agree on that cell.
            var grid = new Array3D<int>(2, 2, 0);
            grid.Set(1, 1, 0, 5);
            Assert.Equal(5, grid.Get(1, 1, 0));
            Assert.Equal(5, grid.Get(new IntVector3(1, 1, 0)));
        }

        [Fact]
        public void ObjectPoolNeverGrows()
        {
            var pool = new ObjectPool<List<int>>(2);
            List<int> a, b, c;
            // With size 2, two objects can be taken; the third request fails instead of
            // allocating.
            Assert.True(pool.TryGetNew(out a));
            Assert.True(pool.TryGetNew(out b));
            Assert.False(pool.TryGetNew(out c));
            Assert.True(pool.Trash(a));
            Assert.True(pool.Trash(b));
            // Only objects handed out by the pool are taken back; a fresh list is refused.
            Assert.False(pool.Trash(new List<int>()));
        }

        [Fact]
        public void ClampAttributeOrdersAndConvertsBounds()
        {
            // Bounds given in reverse order are swapped, so (5, 1) yields min 1 and max 5.
            var ints = new ClampAttribute(5, 1);
            Assert.Equal(1, ints.MinValueInt);
            Assert.Equal(5, ints.MaxValueInt);
            Assert.Equal(1f, ints.MinValueFloat);
            var floats = new ClampAttribute(2.9f, 7.5f);
            // Float bounds convert down to integers: 2.9 becomes 2 and 7.5 becomes 7.
            Assert.Equal(2, floats.MinValueInt);
            Assert.Equal(7, floats.MaxValueInt);
        }

        public class HitNode : TimelineNode
        {
            public int Amount { get; set; }
            public string Clip { get; set; }
        }

        public class HitParams
        {
            public int Damage { get; set; }
            public string Anim { get; set; }
        }

        [Fact]
        public void InteractionSequenceFillsNodesFromParameters()
        {
            var node = new HitNode { ID = 1, Amount = 1, Clip = "a" };
            var sequence = new InteractionSequence<HitParams> { Name = "hit", Timeline = new List<TimelineNode> { node } };
            // The mapping is cleared, then filled with parameter name, node and property name.
            // PrepareForUse is called before any runtime graph is built.
            sequence.ResetParameterMapping();
            sequence.AddParamReference("Damage", node, "Amount");
            sequence.AddParamReference("Anim", node, "Clip");
            sequence.PrepareForUse();
            // The runtime graph carries node copies filled from the parameter object. Damage 42
            // lands in Amount and Anim lands in Clip, while the authored node keeps Amount 1.
            var runtime = sequence.GetRuntimeGraph(new HitParams { Damage = 42, Anim = "swing" });
            var hit = (HitNode)runtime.Timeline[0];
            Assert.Equal(42, hit.Amount);
            Assert.Equal("swing", hit.Clip);
            Assert.Equal(1, node.Amount);
            // Of the HitParams properties, only Damage is an int, so it is the single name
            // returned.
            Assert.Equal(new[] { "Damage" }, sequence.GetPropertiesOfType(typeof(int)));
            Assert.Equal("Damage", sequence.GetParameterReferenceKey(node, "Amount"));
            sequence.RemoveParamReference(node, "Amount");
            Assert.Null(sequence.GetParameterReference(node, "Amount"));
        }

        class CountingSystem : ThreadedSystem
        {
            public int Updates;
            public bool ShutDown;
            /// <summary>
            /// Interlocked is used because Update runs on the worker thread while the test thread
            /// reads the count.
            /// </summary>
            protected override void Update() { Interlocked.Increment(ref Updates); }
            protected override void Shutdown() { ShutDown = true; }
        }

        [Fact]
        public void ThreadedSystemUpdatesUntilStopped()
        {
            var system = new CountingSystem { UpdateRate = 5 };
            // The 60 ms sleep gives the worker time to run Update at least once at rate 5.
            system.Start();
            Thread.Sleep(60);
            Assert.True(system.Stop());
            // The second sleep gives the worker time to call Shutdown and clear Running before
            // those are checked.
            Thread.Sleep(50);
            Assert.True(system.Updates > 0);
            Assert.True(system.ShutDown);
            Assert.False(system.Running);
            // Stopping a system that was never started returns false.
            Assert.False(new CountingSystem().Stop());
        }
    }
}
