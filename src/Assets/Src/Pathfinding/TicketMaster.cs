/*
 * TicketMaster moves work requests onto background workers and hands their results back on Unity's
 * main thread. GetTicket checks a request and queues its ticket in a priority queue shared with
 * the workers, keyed by the integer value of the request's priority. Each TicketProcessor takes
 * tickets from that queue and puts its responses on a concurrent queue. Update drains that queue a
 * few responses per frame and calls the listeners. ReturnTicket drops a ticket that is still
 * queued and marks it cancelled, so a result that is already running or finished never reaches its
 * listener.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Priority_Queue;
using UnityEngine;

namespace Assets.Src.Pathfinding
{
    public class TicketMaster : MonoBehaviour
    {
        public int threadPoolCount;
        /// <summary>
        /// This caps how many responses are taken in one frame; later responses wait for the next
        /// Update.
        /// </summary>
        public int maxResultsPerUpdate = 2;
        private SimplePriorityQueue<Ticket, int> tickets = new SimplePriorityQueue<Ticket, int>();
        private ConcurrentQueue<TicketResponse> finishedTickets = new ConcurrentQueue<TicketResponse>();
        private int resultsPerUpdate;
        private List<TicketProcessor> ticketProcessors = new List<TicketProcessor>();

        void Awake()
        {
            // threadPoolCount workers are started once, in Awake. Each worker loops on a pool
            // thread until OnDestroy stops it.
            for (int i = 0; i < threadPoolCount; i++)
            {
              var ticketProcessor = new TicketProcessor(tickets, finishedTickets);
              ThreadPool.QueueUserWorkItem(ticketProcessor.DoWork);
              ticketProcessors.Add(ticketProcessor);
            }
        }

        void OnDestroy()
        {
            // Stop only sets a flag, so each worker leaves its loop after the sleep or request it
            // is in.
            ticketProcessors.ForEach(p => p.Stop());
        }


        void Update()
        {
            resultsPerUpdate = 0;

            // With a limit of 2 and five waiting responses, two are handled this frame. A
            // cancelled response counts toward the limit too.
            while (resultsPerUpdate < maxResultsPerUpdate && finishedTickets.TryDequeue(out var finishedTicketResponse))
            {
                resultsPerUpdate++;
                // A cancelled response is dequeued and dropped without calling its listener.
                if (!finishedTicketResponse.ticket.IsCancelled)
                {
                    finishedTicketResponse.ticket.ticketRequest.listener?.Invoke(finishedTicketResponse.result);
                }
            }
        }


        public Ticket GetTicket(TicketRequest ticketRequest)
        {
            if (ticketRequest.listener == null || ticketRequest.processingRequest == null)
                throw new ArgumentException("Must parse a valid listener and processingRequest");

            var ticket = new Ticket(ticketRequest.id, ticketRequest);

            // The SimplePriorityQueue dequeues the lowest priority value first, so the order
            // depends on the integer values of TicketPriority.
            tickets.Enqueue(ticket, (int) ticketRequest.ticketPriority);
            return ticket;
        }

        public void ReturnTicket(Ticket ticket)
        {
            if (ticket == null) return;

            // If a worker has already taken the ticket, the remove finds nothing, and the flag
            // still stops the listener.
            tickets.TryRemove(ticket);
            ticket.IsCancelled = true;
        }

        void RunTestCase()
        {
            var maxTestX = 20;
            var maxTestY = 2;
            var pathfinder = FindObjectOfType<Pathfinder>();

            for (int x = -maxTestX; x < maxTestX; x++)
            {
                // Loop variables of a for statement are shared across iterations, so these copies
                // give each closure its own coordinates.
                var xScoped = x;
                for (int y = -maxTestY; y < maxTestY; y++)
                {
                    var yScoped = y;
                    var ticketRequest = new TicketRequest
                    {
                        id = GetInstanceID(),
                        listener = (result) =>
                        {
                            var path = result as Stack<Point2D>;
                            Debug.Log($"({xScoped},{yScoped}): Got a path response with {path.Count} steps");
                        },
                        processingRequest = () =>
                        {
                            var startTile = new Tile()
                            {
                                location = new Point2D(xScoped, yScoped)
                            };

                            var endTile = new Tile()
                            {
                                location = new Point2D(20, 4)
                            };

                            return pathfinder.GetPath(startTile, endTile);
                        },
                        ticketPriority = TicketPriority.Medium
                    };

                    // The loops queue 40 × 4 = 160 medium-priority requests, with x from -20 to 19
                    // and y from -2 to 1, all heading to (20,4).
                    GetTicket(ticketRequest);
                }
            }

            var ticketRequestHighPrio = new TicketRequest
            {
                id = GetInstanceID(),
                listener = (result) =>
                {
                    var path = result as Stack<Point2D>;
                    Debug.Log($"High prio path done: {path.Count} steps");
                },
                processingRequest = () =>
                {
                    var startTile = new Tile()
                    {
                        location = new Point2D(-12, 5)
                    };

                    var endTile = new Tile()
                    {
                        location = new Point2D(20, 5)
                    };
                    return pathfinder.GetPath(startTile, endTile);
                },
                ticketPriority = TicketPriority.High
            };

            GetTicket(ticketRequestHighPrio);

            var ticketRequestLowPrio = new TicketRequest
            {
                id = GetInstanceID(),
                listener = (result) =>
                {
                    var path = result as Stack<Point2D>;
                    Debug.Log($"That one annoying path at the end: {path.Count} steps");
                },
                processingRequest = () =>
                {
                    var startTile = new Tile()
                    {
                        location = new Point2D(-12, 5)
                    };

                    var endTile = new Tile()
                    {
                        location = new Point2D(20, 5)
                    };
                    return pathfinder.GetPath(startTile, endTile);
                },
                ticketPriority = TicketPriority.Low
            };


            GetTicket(ticketRequestLowPrio);

            var ticketRequestCancelled = new TicketRequest
            {
                id = GetInstanceID(),
                listener = (result) =>
                {
                    var path = result as Stack<Point2D>;
                    Debug.Log($"The ticket that was cancelled. This should not have finished: {path.Count} steps");
                },
                processingRequest = () =>
                {
                    var startTile = new Tile()
                    {
                        location = new Point2D(-12, 5)
                    };

                    var endTile = new Tile()
                    {
                        location = new Point2D(20, 5)
                    };
                    return pathfinder.GetPath(startTile, endTile);
                },
                ticketPriority = TicketPriority.Low
            };
            var ticketCancelled = GetTicket(ticketRequestCancelled);
            // The ticket is returned at once, so its listener does not run, and if it is still
            // queued it never runs at all.
            ReturnTicket(ticketCancelled);
        }
    }
}
