// The start's main loop: boots, then runs frames at about 30 a second while typed commands run between frames.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        Boot.Start(args);
        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        // A background thread feeds typed lines into a concurrent queue, so the frame loop never
        // blocks on Console.ReadLine. ReadLine returns null at end of input, and that ends the
        // thread.
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Enqueue(line);
            }
        });
        // As a background thread, it does not keep the process alive once Engine.Running turns
        // false, even while it still waits on input.
        reader.IsBackground = true;
        reader.Start();

        Stopwatch clock = Stopwatch.StartNew();
        double last = 0.0;
        double waitUntil = 0.0;
        while (Engine.Running)
        {
            double now = clock.Elapsed.TotalSeconds;
            // The step gets the wall-clock time since the previous step. The first one counts from
            // the stopwatch's start.
            Engine.Step((float)(now - last));
            last = now;
            string command;
            // Commands run only after a step, and only once now reaches waitUntil. After "wait 2",
            // later lines stay queued for two seconds while frames keep stepping. The Running
            // check stops draining once a command ends the engine.
            while (Engine.Running && now >= waitUntil && lines.TryDequeue(out command))
            {
                Console.WriteLine("> " + command);
                string[] words = command.Trim().Split(' ');
                double seconds;
                // Parsing uses the invariant culture, so "0.5" reads the same in any locale. A
                // "wait" with a missing or unreadable number falls through to Commands.Run.
                if (words[0] == "wait" && words.Length > 1 && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                {
                    waitUntil = now + seconds;
                    continue;
                }
                string output = Commands.Run(command);
                if (output.Length > 0)
                {
                    Console.WriteLine(output);
                }
            }
            // Aims at 1/30 s after the frame began. With last = 1.000 and 1.010 now elapsed,
            // (1.0333 − 1.010) × 1000 gives 23 ms. An overrun gives zero or less, and the next
            // frame starts at once.
            int sleep = (int)((last + 1.0 / 30.0 - clock.Elapsed.TotalSeconds) * 1000.0);
            if (sleep > 0)
            {
                Thread.Sleep(sleep);
            }
        }
    }
}
