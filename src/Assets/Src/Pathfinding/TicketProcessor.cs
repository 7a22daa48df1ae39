/*
 * TicketProcessor is the worker loop for TicketMaster. It runs on a pool thread, takes the next
 * ticket from the shared priority queue, runs its request and puts the response on the concurrent
 * queue for the main thread to read. When the queue is empty, it sleeps 5 ms and polls again. It
 * stops only when Stop sets the flag.
 */
using System;
using System.Collections.Concurrent;
using Priority_Queue;
using UnityEngine;

namespace Assets.Src.Pathfinding
{
    public class TicketProcessor
    {
        private readonly SimplePriorityQueue<Ticket, int> tickets;
        private readonly ConcurrentQueue<TicketResponse> finishedTickets;
        bool stop;

        public TicketProcessor(SimplePriorityQueue<Ticket, int> tickets, ConcurrentQueue<TicketResponse> finishedTickets)

        {
            this.tickets = tickets;
            this.finishedTickets = finishedTickets;
        }

        public void Stop()
        {
            stop = true;
        }

        public void DoWork(object state)
        {
            while (!stop)
            {
                try
                {
                    if (!tickets.TryDequeue(out var ticket))
                    {
                        System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(5));
                        continue;
                    }

                    // Each dequeued ticket waits 100 ms before its request runs.
                    System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(100));

                    // A request that throws is logged below and produces no response, so its
                    // listener is never called.
                    var processResult = ticket.ticketRequest.processingRequest();

                    var response = new TicketResponse(processResult,ticket);
                    finishedTickets.Enqueue(response);
                }
                catch (Exception ex)
                {
                    Debug.Log("Ticket processor exception: " + ex);
                }
            }
        }
    }
}
