/*
 * A plain holder that pairs a channel name with its queue, exchange, routing keys, RabbitMQ model
 * and two callbacks; it has no behavior of its own.
 */
using System.Collections.Generic;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using System;

namespace Melnetra.AMQP {

    public class Channel {
        public string Name;
        public string Queue;
        public string Exchange;
        public List<string> Routes;

        public Action<Channel> OnChannelOpened;
        public Action<BasicDeliverEventArgs> OnMessageReceived;

        public IModel Model;

    }
}
