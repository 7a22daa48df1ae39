/*
 * A Ticket tracks one queued piece of work and its cancel flag. A TicketRequest pairs the function
 * run on a worker thread with the listener that later receives its result. A TicketResponse
 * carries that result back together with its ticket.
 */
using System;

namespace Assets.Src.Pathfinding
{
    public class Ticket
    {
        /// <summary>
        /// ReturnTicket sets this flag, and TicketMaster.Update checks it so a cancelled ticket's
        /// listener is skipped.
        /// </summary>
        public bool IsCancelled { get; set; }

        public int callerId;
        public TicketRequest ticketRequest;
        public Guid guid;

        public Ticket(int callerId, TicketRequest ticketRequest)
        {
            this.callerId = callerId;
            this.ticketRequest = ticketRequest;

            guid = Guid.NewGuid();
            IsCancelled = false;
        }
    }

    public struct TicketRequest
    {
        /// <summary>
        /// The listener receives the result on the main thread, from TicketMaster.Update.
        /// </summary>
        public Action<object> listener;
        /// <summary>
        /// This function runs on a worker thread.
        /// </summary>
        public Func<object> processingRequest;
        public int id;
        public TicketPriority ticketPriority;

        public TicketRequest(int id, TicketPriority ticketPriority, Action<object> listener, Func<object> processingRequest)
        {
            this.id = id;
            this.ticketPriority = ticketPriority;
            this.listener = listener;
            this.processingRequest = processingRequest;
        }
    }

    public struct TicketResponse
    {
        public object result;
        public Ticket ticket;

        public TicketResponse(object result, Ticket ticket)
        {
            this.result = result;
            this.ticket = ticket;
        }
    }
}
