/*
 * Frames byte packets over a serial port and routes received packets to waiting callers and to a
 * command handler. Open configures the port as 8N1 and, under Mono, starts a polling thread
 * instead of relying on the DataReceived event. Either path feeds ReceiveData, which unstuffs
 * bytes into a shared 4096-byte buffer through a small state machine. Each complete packet is
 * copied and queued to the thread pool, where DispatchPacket signals every registered waiter whose
 * id matches the packet's first byte and then calls CommandHandler. A caller registers with
 * SetWaitForEvent before sending a request, then blocks in WaitForResponse, which always
 * unregisters the waiter.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;

namespace EVRAFEN
{
    class SerialProduct
    {
        /// <summary>
        /// Framing bytes: DC1 DC2 opens a packet, DC1 DC3 closes it, and DC1 DC4 inside a packet
        /// stands for one literal DC1 payload byte.
        /// </summary>
        const byte DC1 = 0x11;
        const byte DC2 = 0x12;
        const byte DC3 = 0x13;
        const byte DC4 = 0x14;

        /// <summary>
        /// Longest unstuffed payload ReceiveData accepts; a packet that would grow past it is
        /// dropped.
        /// </summary>
        const int PACKET_BUFFER_SIZE = 4096;

        public delegate void CommandHandlerDelegate(byte[] packet);

        /// <summary>
        /// Called on a thread-pool thread with every dispatched packet, after matching waiters have
        /// been signalled.
        /// </summary>
        public CommandHandlerDelegate CommandHandler;
        private SerialPort serialPort;
       
        /// <summary>
        /// Reassembly buffer reused by successive ReceiveData calls; packetCount is the number of
        /// payload bytes it holds.
        /// </summary>
        private byte[] packet;
        private int packetCount;
        /// <summary>
        /// packetIP is true between a DC1 DC2 start and the closing DC1 DC3. packetDC1Found means
        /// the previous byte was a DC1 not yet consumed, and it carries across calls, so a marker
        /// split between two reads still decodes.
        /// </summary>
        private bool packetIP;
        private bool packetDC1Found;
        /// <summary>
        /// Guards waitObjects, which callers change when registering or removing waiters and which
        /// DispatchPacket reads on pool threads.
        /// </summary>
        private Mutex waitMutex;
        private List<WaitForObject> waitObjects;
        /// <summary>
        /// The handler is kept in a field so that Close can remove the same delegate instance from
        /// the port.
        /// </summary>
        private SerialDataReceivedEventHandler receiveData;
        
        public SerialProduct()
        {
            receiveData = new SerialDataReceivedEventHandler(ReceiveData);
            packetCount = 0;
            packetIP = false;
            packetDC1Found = false;
            
            packet = new byte[PACKET_BUFFER_SIZE];
            waitMutex = new Mutex(false);
            waitObjects = new List<WaitForObject>();
        }

        ~SerialProduct()
        {
            if (serialPort != null)
            {
                serialPort.Close();
                serialPort.DataReceived -= receiveData;
                serialPort = null;
            }
        }

        /// <summary>
        /// Returns false after showing the exception text in a message box if the port cannot be
        /// created or opened. Decoder state is reset so no partial packet from an earlier port is
        /// carried over.
        /// </summary>
        public bool Open(String portName, int baudrate)
        {
            if (serialPort != null)
            {
                if (serialPort.IsOpen)
                {
                    serialPort.Close();
                }
            }

            try
            {
                serialPort = new SerialPort(portName, baudrate, Parity.None, 8, StopBits.One);
                packetIP = false;
                packetDC1Found = false;
                packetCount = 0;
                serialPort.DataReceived += receiveData;
                serialPort.Open();
                if (Type.GetType("Mono.Runtime") != null)
                {
                    // Mono never raises DataReceived, so poll the port on a background thread.
                    Thread pollThread = new Thread(new ParameterizedThreadStart(PollPort));
                    pollThread.IsBackground = true;
                    pollThread.Start(serialPort);
                }
            }
            catch(Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        public void Close()
        {
            if (serialPort != null)
            {
                serialPort.Close();
                serialPort.DataReceived -= receiveData;
                serialPort = null;
            }
        }

        public bool IsOpen()
        {
            bool open = false;
            if (serialPort != null)
            {
                open = serialPort.IsOpen;
            }

            return open;
        }

        // Hands arriving bytes to ReceiveData while the port stays open.
        private void PollPort(object port)
        {
            SerialPort serialPort = port as SerialPort;
            try
            {
                // Ends when Close makes IsOpen false or when an access to the closed port throws;
                // the 1 ms sleep keeps an idle port from spinning a core.
                while (serialPort.IsOpen)
                {
                    if (serialPort.BytesToRead > 0)
                    {
                        // Null event args are acceptable here because ReceiveData uses only the
                        // sender.
                        ReceiveData(serialPort, null);
                    }
                    else
                    {
                        Thread.Sleep(1);
                    }
                }
            }
            catch (Exception)
            {
                // the port was closed while polling
            }
        }

        /// <summary>
        /// Reads every byte currently waiting and runs each one through the decoder. Example: 11 12
        /// 05 11 14 07 11 13 yields the payload 05 11 07, which is copied to a new array and queued
        /// for DispatchPacket.
        /// </summary>
        private void ReceiveData(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort serialPort = sender as SerialPort;
            int count = serialPort.BytesToRead;
            byte[] buffer = new byte[count];

            serialPort.Read(buffer, 0, count);

            for (int i = 0; i < count; i ++)
            {
                if (packetIP)
                {
                    if (packetDC1Found)
                    {
                        packetDC1Found = false;
                        switch (buffer[i])
                        {
                            case DC3:
                                // A fresh copy is handed off because packet is reused for the next
                                // frame as soon as this loop continues.
                                byte[] p = new byte[packetCount];
                                Array.Copy(packet, p, packetCount);
                                ThreadPool.QueueUserWorkItem(new WaitCallback(DispatchPacket), p);
                                packetIP = false;
                                packetCount = 0;
                                break;
                            case DC4:
                                if (packetCount == PACKET_BUFFER_SIZE)
                                {
                                    packetIP = false;
                                    packetCount = 0;
                                }
                                else
                                {
                                    packet[packetCount++] = (DC1);
                                }
                                break;
                            // Any other byte after DC1 inside a packet abandons the packet; that
                            // byte is not checked as a new start marker.
                            default:
                                packetIP = false;
                                packetCount = 0;
                                break;
                        }
                    }
                    else 
                    {
                        if (buffer[i] == DC1)
                        {
                            packetDC1Found = true;
                        }
                        else if (packetCount == PACKET_BUFFER_SIZE)
                        {
                            packetCount = 0;
                            packetIP = false;
                        }
                        else
                        {
                            packet[packetCount++] = buffer[i];
                        }
                    }
                }
                else 
                {
                    if (packetDC1Found)
                    {
                        packetDC1Found = false;
                        // Outside a packet only DC1 DC2 starts a frame. A repeated DC1 keeps the
                        // pending marker, so 11 11 12 still opens one, and any other byte is
                        // discarded.
                        switch (buffer[i])
                        {
                            case DC2:
                                packetIP = true;
                                packetCount = 0;
                                break;
                            case DC1:
                                packetDC1Found = true;
                                break;
                        }
                    }
                    else 
                    {
                        if (buffer[i] == DC1)
                        {
                            packetDC1Found = true;
                        }
                    }
                }
            } // for iter
        } // ReceiveData    


        /// <summary>
        /// Each waiter with a matching id gets its own copy, so several callers can wait on the
        /// same id. A packet nobody registered for reaches only CommandHandler, and empty packets
        /// are ignored.
        /// </summary>
        protected virtual void DispatchPacket(object threadcontext)
        {
            byte[] packet = threadcontext as byte[];
            if (packet == null)
                return;
            if (packet.Length == 0)
                return;

            waitMutex.WaitOne();
            foreach (WaitForObject wfo in waitObjects)
            {
                if (wfo.id == packet[0])
                {
                    wfo.data = new byte[packet.Length];
                    packet.CopyTo(wfo.data, 0);
                    wfo.waitEvent.Set();
                }
            }
            waitMutex.ReleaseMutex();

            if (CommandHandler != null)
            {
                CommandHandler(packet);
            }

        }


        /// <summary>
        /// Example: payload 05 11 becomes 11 12 05 11 14 11 13. Its size is 4 framing bytes plus 2
        /// payload bytes plus 1 stuff byte, which is 7.
        /// </summary>
        public void Send_Packet(byte[] packet)
        {
            // Calculate the packet size including stuffing.
            int packetStuffSize = 4;
            for (int iter = 0; iter < packet.Length; iter ++)
            {
                if (packet[iter] == DC1)
                {
                    // stuff count
                    packetStuffSize++;
                }
                packetStuffSize++;
            }

            // Setup packet.
            byte[] pk = new byte[packetStuffSize];
            int count = 0;
            pk[count++] = DC1;
            pk[count++] = DC2;
            for (int iter = 0; iter < packet.Length; iter ++)
            {
                pk[count++] = packet[iter];
                if (packet[iter] == DC1)
                {
                    // stuff packet.
                    pk[count++] = DC4;
                }
            }
            pk[count++] = DC1;
            pk[count++] = DC3;

            // Send packet.
            serialPort.Write(pk, 0, pk.Length);            
        } 

        /// <summary>
        /// Does nothing here; derived classes can override it.
        /// </summary>
        public virtual void ProductCommandHandler(byte[] packet)
        {
        }

        public class WaitForObject
        {
            public byte id;
            public EventWaitHandle waitEvent;
            public byte[] data;
            public WaitForObject()
            {
            }
        };


  
        /// <summary>
        /// Register before sending the request, because DispatchPacket fills only waiters already
        /// in the list and a reply that arrives earlier is not stored. The event is manual-reset,
        /// so it stays signalled once set.
        /// </summary>
        public WaitForObject SetWaitForEvent(byte id)
        {

            WaitForObject wfo = new WaitForObject();
            wfo.id = id;
            wfo.waitEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
            wfo.data = null;
            waitMutex.WaitOne();
            waitObjects.Add(wfo);
            waitMutex.ReleaseMutex();

            return wfo;
        }

        /// <summary>
        /// Returns true when a matching packet arrived within timeout milliseconds, with its bytes
        /// in wfo.data. In both outcomes the waiter is removed and its event closed, so each
        /// WaitForObject serves a single call.
        /// </summary>
        public bool WaitForResponse(WaitForObject wfo, int timeout)
        {
            if (wfo.waitEvent.WaitOne(timeout, false))
            {
                waitMutex.WaitOne();
                waitObjects.Remove(wfo);
                waitMutex.ReleaseMutex();
                wfo.waitEvent.Close();
                return true;
            }

            waitMutex.WaitOne();
            waitObjects.Remove(wfo);
            waitMutex.ReleaseMutex();
            wfo.waitEvent.Close();

            return false;
        }


    } // class SerialProduct
} // namespace EVRAFEN
