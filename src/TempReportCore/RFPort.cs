/*
 * Drives a radio gateway through Gateway.sendMessage to manage sessions, wake nodes, read node
 * task data and discover logger nodes. Several operations send a request that starts a gateway
 * script and then block in WaitForScriptComplete, which polls the gateway status until its Script
 * field reads zero. A session is restarted by sending a stop request followed by a start request.
 * Discovery and wake-up both begin with such a restart.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using TempReportCore.Classes;
using System.Threading;

namespace TempReportCore
{
    public static class RFPort
    {
        /// <summary>
        /// Polls every 30 ms until a status answer reports Script equal to zero; null answers are
        /// retried, and once more than 10 seconds have passed in total a plain Exception is thrown.
        /// </summary>
        public static void WaitForScriptComplete()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            DongleGetStatusRequest ds = new DongleGetStatusRequest();
            while (true)
            {
                if (sw.ElapsedMilliseconds > 10000) // Коротко. 10 секунд
                    throw new Exception("Gateway is not responding.");
                DongleGetStatusAnswer answer = Gateway.sendMessage(ds);
                if (answer != null)
                {
                    if (answer.Script == 0)
                        break;
                    Thread.Sleep(30);
                    continue;
                }
                Thread.Sleep(30);
            }
        }

        public static void wakeUpGroup(uint groupId)
        {
            // The group is addressed by putting groupId in the NodeSerialID field with Group set
            // to 1, and it is woken for 4 seconds at medium range.
            StartNewSession();
            Gateway.sendMessage(new WakeUpNodeRequest()
            {
                Group = 1,
                NodeSerialID = groupId,
                WakeUpDuretionSec = 4,
                Range = Range.Medium
            });

            WaitForScriptComplete();
        }

        public static void wakeUpNode(ref Classes.Range TxPower, uint nodeSerialId, AccessControl.Password access)
        {
            // A Sleep prescript is sent first and any failure is ignored, so the wake-up goes
            // ahead whether or not it was delivered.
            try
            {
                Gateway.sendMessage(new RunPrescriptRequest()
                {
                    NodeSerialID = nodeSerialId,
                    Group = 0,
                    PrescriptParam = 0,
                    PrescriptCommand = PrescriptCommand.Sleep
                });
            }
            catch (Exception ex)
            {
            }

            StartNewSession();

            byte wakeUpDuration = 4;
            // A node with a recorded answer less than 10 minutes old gets a 1 second wake-up
            // instead of 4; for example, an answer 3 minutes old gives 1 and one 12 minutes old
            // gives 4.
            if (Gateway.nodesLastAnswers.ContainsKey(nodeSerialId))
            {
                TimeSpan ts = DateTime.Now - Gateway.nodesLastAnswers[nodeSerialId];
                if (ts.TotalMinutes < 10)
                {
                    wakeUpDuration = 1;
                }
            }

            WakeUpNodeRequest wr = new WakeUpNodeRequest();
            wr.NodeSerialID = nodeSerialId;
            wr.WakeUpDuretionSec = wakeUpDuration;
            wr.Range = TxPower;

            // Without a password, the request is sent with no domain or password fields set here.
            if (access != null)
            {
                wr.DomPass = access.DomPass;
                wr.DomainOrPassword = access.passwordHash;

            }

            Gateway.sendMessage(wr);
            WaitForScriptComplete();

            // Получаем последнюю тревогу
            int maxRetries = 5;
            // Counting index down from 5 to 0 gives six attempts. Each attempt resends the same
            // request with a zero duration and stores the returned AlarmTimeStamp on the node as
            // both SecurityTimeStamp and SecurityTimestampBatch.
            for (int index = maxRetries; index >= 0; index--)
            {
                try
                {
                    wr.WakeUpDuretionSec = 0;
                    WakeUpNodeAnswer wal = Gateway.sendMessage(wr);
                    if (wal != null)
                    {

                        new RFNode(nodeSerialId).SecurityTimeStamp = wal.AlarmTimeStamp;
                        new RFNode(nodeSerialId).SecurityTimestampBatch = wal.AlarmTimeStamp;
                    }
                    WaitForScriptComplete();
                    break;
                }
                catch
                {
                    Thread.Sleep(50);
                    // Only a failure on the last attempt escapes, as a TimeoutException; earlier
                    // exceptions are discarded after a 50 ms pause.
                    if (index == 0)
                    {
                        throw new TimeoutException();
                    }

                }
            }


        }

        /// <summary>
        /// The request asks with Cnt 0 and passes TxPower by reference on to
        /// Gateway.sendMessageToNode; the answer's Dat bytes are deserialized as a LogStatus.
        /// </summary>
        public static Classes.LogStatus readNodeTaskUDB(AccessControl.Password access, ref Classes.Range TxPower, uint nodeSerialID, Classes.TasksUDBNo uDBNo, uint Offset)
        {
            ReadNodeTasksUDBRequest req = new ReadNodeTasksUDBRequest();
            req.Group = 0;
            req.NodeSerialID = nodeSerialID;
            req.TasksUDBNo = uDBNo;
            req.Offset = Offset;
            req.Cnt = 0;

            return Classes.SerializedStuct.fromBytes<LogStatus>(Gateway.sendMessageToNode(access, nodeSerialID, ref TxPower, req).Dat);
        }
        public static void StartNewSession()
        {
            // Stopping first closes any open session before a new one begins.
            StopSession();

            Gateway.sendMessage(new RFTSessionStartRequest());
        }
        private static void StopSession()
        {
            Gateway.sendMessage(new RFTSessionStopRequest());
        }
        /// <summary>
        /// Discovery runs one collect round with a 4 second wake-up, then one with none, then
        /// repeats zero-wake-up rounds until a round adds no new node. The result holds only
        /// LoggerWEC_01 nodes, each serial number once.
        /// </summary>
        public static List<RFNode> collect()
        {
            StartNewSession();
            List<RFNode> result = new List<RFNode>();
            collectNodes(0x04, ref result);
            collectNodes(0x00, ref result);
           int cnt;
            do
            {
                cnt = 0;
                cnt += collectNodes(0x00, ref result);
            } while (cnt > 0);
            return result;
        }

        public static uint readGatewayOwner()
        {
            return Gateway.readGatewayOwner();
        }

        public static void setGatewayOwner(uint newOwnerID)
        {
            Gateway.setGatewayOwner(newOwnerID);
        }
        /// <summary>
        /// Sends a collect request with 32 time slots at medium power and waits for the script to
        /// finish. It then reads the collected list and appends only LoggerWEC_01 nodes whose
        /// serial number is not yet in result, returning how many were appended.
        /// </summary>
        static int collectNodes(Byte wakeup, ref List<RFNode> result)
        {
            Gateway.sendMessage(new RFCollectRequest()
            {
                TimeSlots = 32,
                Group = 0,
                RFPower = Classes.Range.Medium,
                WakeUpDurationInSeconds = wakeup,

            });

            WaitForScriptComplete();

            ReadCollectedAnswer a = Gateway.sendMessage(new ReadCollectedRequest());
            int added = 0;
            foreach (NodeInfo answerNode in a.Nodes)
            {
                if (answerNode.Type == RFNodeType.LoggerWEC_01)
                    if (result.Find((p) => { return p.SerialNumber == answerNode.SerialNumber; }) == null)
                    {
                        RFNode node = new RFNode(answerNode.SerialNumber);
                        node.Type = answerNode.Type;
                        result.Add(node);
                        added++;
                    }
            }
            return added;
        }


    }
}
