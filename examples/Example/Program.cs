// GETs the function named by args[0] and POSTs the JSON in args[2] to the function named by args[1],
// both at once from one NetworkService, and prints each reply as its callback runs.
using System;
using System.Collections.Generic;
using System.Threading;
using SimulateSDK;

var service = new NetworkService();
using var done = new CountdownEvent(2);

void Print(string call, string? reply)
{
    Console.WriteLine($"{call}: {reply ?? "failed"}");
    done.Signal();
}

service.AsyncGet(args[0], new Dictionary<string, string> { ["X-Example-Get"] = "1" }, reply => Print("GET " + args[0], reply));
service.AsyncPost(args[1], args[2], new Dictionary<string, string> { ["X-Example-Post"] = "1" }, reply => Print("POST " + args[1], reply));
done.Wait();
