/*
 * Sends a mail by resolving the recipient domain's mail exchange hosts and handing the message
 * straight to one of them over SMTP on port 25. Send takes the domain part of both addresses,
 * resolves the recipient's MX hosts with an iterative DNS resolver built in this class, and tries
 * each resolved address in turn through SmtpClientEx, which announces the sender's domain as its
 * client name. The resolver encodes queries with DnsMessageCoder, sends them over UDP, starts from
 * locally configured name servers followed by a built-in root list, and follows authority
 * referrals itself. Lookups that use the static server list take a lock on it, so they run one at
 * a time.
 */
using System;
using System.Net.Mail;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.IO;
using System.Text;


namespace TempReportCore.Communication
{

    /// <summary>
    /// MX直投方式发送
    /// </summary>
    public class DirectMail
    {
        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="from">发件人</param>
        /// <param name="to">收件人</param>
        /// <returns></returns>
        public static bool Send(string from,string to, string subject, string body)
        {

            string domainName = GetDomainName(from);
            IPAddress[] mailServer = GetMailExchangeServer(GetDomainName(to));
            // No mail server was found for the recipient's domain: nothing is sent.
            if (mailServer == null) return false;
            // Only the latest failure is kept; each failed address overwrites the exception from
            // the one before.
            Exception excep = null;
            foreach (IPAddress ip in mailServer)
            {
                try
                { 
                   
                    // Each attempt builds a fresh client for one address and port 25 and disposes
                    // it after its single Send, whether the send succeeds or throws.
                    using (SmtpClientEx smtp = new SmtpClientEx(ip.ToString(), 25, domainName))
                    {
                        smtp.Send(from, to, subject, body);
                    }
                    // The first address that accepts the message ends the method, so the remaining
                    // addresses are never contacted.
                    return true;

                }
                catch (Exception ex)
                {
                    excep = ex;
                }
            }
            // When every address failed, the last exception is rethrown to the caller; false comes
            // back only when the address array was empty, because then the loop never ran and no
            // exception was stored.
            if (excep != null) throw excep;
            return false;
        }




        /// <summary>
        /// 重写SmtpClient来修改默认的HELO指示(注意，它依赖于微软的实现)
        /// </summary>
        public class SmtpClientEx : SmtpClient
        {
            /// <summary>
            /// Writes the given name into SmtpClient's non-public instance field "clientDomain"
            /// through reflection, replacing the client name the base class would otherwise use.
            /// GetField returns null when the running SmtpClient has no field of that name, and
            /// SetValue then throws.
            /// </summary>
            private void SetClient(string client)
            {
                Type type = typeof(SmtpClient);
                System.Reflection.FieldInfo field = type.GetField("clientDomain", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                field.SetValue(this, client);
            }
            /// <summary>
            /// The parameterless constructor leaves the base class's own client name in place.
            /// </summary>
            public SmtpClientEx() : base() { }
            public SmtpClientEx(string client)
                : base()
            {
                SetClient(client);
            }
            public SmtpClientEx(string host, string client)
                : base(host)
            {
                SetClient(client);
            }
            /// <summary>
            /// This is the form Send uses: host and port go to the base constructor first, and the
            /// client name is patched right after, before any message can be sent.
            /// </summary>
            public SmtpClientEx(string host, int port, string client)
                : base(host, port)
            {
                SetClient(client);
            }
        }


        #region 目标域名解析及添加记录
        //域名服务器列表
        private static List<IPAddress> DnsServers = new List<IPAddress>();
        //根服务器的IP地址列表
        private static List<IPAddress> RootDnsServers = GetRootDnsServers();
        // Servers that keep referring a query on to each other end the lookup after this many referrals.
        private const int MaxReferrals = 8;
        /// <summary>
        /// 获取邮件地址的域名
        /// </summary>
        /// <param name="emailAddress">邮件地址</param>
        /// <returns>域名</returns>
        private static string GetDomainName(string emailAddress)
        {
            // A string without '@' is rejected with ArgumentException before any lookup is made.
            int at = emailAddress.IndexOf('@');
            if (at == -1) throw new ArgumentException("Not a valid email address", "emailAddress");
            if (emailAddress.IndexOf('<') > -1 && emailAddress.IndexOf('>') > -1)
            { return emailAddress.Substring(at + 1, emailAddress.IndexOf('>') - at - 1); }
            return emailAddress.Substring(at + 1);
        }
        /// <summary>
        /// 获取收件人的邮件交换服务器
        /// </summary>
        /// <param name="domainName">收件人域名</param>
        /// <returns>邮件服务器地址列表(包括别名服务器)</returns>
        private static IPAddress[] GetMailExchangeServer(string domainName)
        {
            // Null here means no server produced an answer for the MX query.
            IPHostEntry record = GetIPHostEntryForMailExchange(domainName);
            if (record == null) return null;
            // Addresses come from A records in the reply's additional section that belong to the
            // MX hosts; when none matched, only the first MX host name, in answer order and
            // regardless of its preference value, is resolved through the system resolver.
            if (record.AddressList.Length != 0) return record.AddressList;
            else if (record.Aliases.Length != 0) return Dns.GetHostAddresses(record.Aliases[0]);
            // Reached when the answer held no usable MX host, for example when its answer records
            // were of another type or another owner name.
            return null;
        }

        /// <summary>
        /// 获取域名的邮件交换服务器记录
        /// </summary>
        /// <param name="domainName">域名</param>
        /// <returns>邮件交换服务器记录</returns> 
        private static IPHostEntry GetIPHostEntryForMailExchange(string domainName)
        {
            // FindDnsServers may return null, and then only the built-in root servers are asked.
            return GetIPHostEntry(domainName, QueryType.MailExchange, FindDnsServers());
        }


        /// <summary>
        /// 获取域名记录(Mx查找)
        /// </summary>
        /// <param name="domainName">域名</param>
        /// <param name="queryType">查询类型</param>
        /// <param name="dnsServers">解析服务器列表，可以为Null</param>
        /// <returns>域名记录</returns>
        public static IPHostEntry GetIPHostEntry(string domainName, QueryType queryType, string[] dnsServers)
        {
            // Both null and "" are rejected before the lock is taken.
            if (string.IsNullOrEmpty(domainName)) throw new ArgumentException("Domain name is empty.", "domainName");
            // The server list is shared, so one lookup at a time fills and walks it.
            lock (DnsServers)
            {
            // Clearing first drops the servers from the previous lookup; local servers are added
            // ahead of the roots so they are asked first.
            DnsServers.Clear();
            if (dnsServers != null)
                foreach (string dns in dnsServers)
                    DnsServers.Add(IPAddress.Parse(dns));
            DnsServers.AddRange(RootDnsServers);
            // Up to ten passes over the whole list; each pass asks every server again, so a reply
            // lost over UDP gets another chance. With two local servers and six roots, a name that
            // never resolves costs up to 80 top-level queries, each able to wait 5 seconds, plus
            // any referrals they follow.
            for (int i = 0; i < 10; i++)
            {
                foreach (IPAddress dnsServer in DnsServers)
                {
                    IPHostEntry record = GetIPHostEntry(domainName, queryType, dnsServer);
                    // The first non-null entry wins; returning from inside the lock releases it.
                    if (record != null) return record;
                }
            }
            }
            return null;
        }
        /// <summary>
        /// 查询域名服务器
        /// </summary>
        /// <param name="query">查询</param>
        /// <param name="serverIP">服务器IP地址</param>
        /// <returns>查询返回结果</returns>
        private static byte[] QueryServer(byte[] query, IPAddress serverIP)
        {
            //查询解析
            byte[] result = null;
            try
            {
                // The socket is IPv4 only, so every server address, including referral targets,
                // must be IPv4.
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                IPEndPoint clientIP = new IPEndPoint(IPAddress.Any, 0);
                // Binding to port 0 lets the system choose a free local port for the reply.
                socket.Bind(clientIP);
                IPEndPoint serverNS = new IPEndPoint(serverIP, 53);
                // Connecting a UDP socket fixes the destination for Send and makes Receive accept
                // datagrams only from that server.
                socket.Connect(serverNS);
                socket.Send(query);
                // Poll takes microseconds, so 5000000 is the five-second wait; if no datagram is
                // readable in that time, result stays null.
                if (socket.Poll(5000000, SelectMode.SelectRead))//5秒超时
                {
                    // The 512-byte buffer matches the classic DNS limit for UDP messages; a
                    // shorter reply leaves trailing zeros that the decoder never reaches, because
                    // it reads only as many records as the header counts.
                    result = new byte[512];
                    socket.Receive(result);
                }
                socket.Close();
                }
            }
            catch { }
            // Exceptions are swallowed, so callers see either the buffer or null; a timeout, or a
            // failure before the buffer is created, gives null.
            return result;

        }
        /// <summary>
        /// 获取记录名指向的IP列表
        /// </summary>
        /// <param name="domainName">域名</param>
        /// <param name="answer">查询返回结果</param>
        /// <returns>IP列表</returns>
        private static IPAddress[] GetAddressList(string domainName, DnsMessage answer)
        {
            // Only A records from the answer section whose owner name equals the queried name
            // exactly, case included, are taken, so an alias record in the answers adds no address
            // here.
            List<IPAddress> result = new List<IPAddress>();
            foreach (DnsResource record in answer.Answers)
            {
                if (record.QueryType == QueryType.Address && record.Name == domainName)
                {
                    // Content is the 4-byte array stored by DecodeRecordContent, so each entry is
                    // an IPv4 address.
                    IPAddress ip = new IPAddress((byte[])record.Content);
                    result.Add(ip);
                }
            }
            return result.ToArray();
        }
        /// <summary>
        /// 获取域名记录
        /// </summary>
        /// <param name="domainName">域名</param>
        /// <param name="queryType">查询类型</param>
        /// <param name="dnsServer">域名服务器IP地址</param>
        /// <param name="referrals">Referrals already followed to reach dnsServer; past MaxReferrals the lookup gives up.</param>
        /// <returns>域名记录</returns>
        public static IPHostEntry GetIPHostEntry(string domainName, QueryType queryType, IPAddress dnsServer, int referrals = 0)
        {
            // With MaxReferrals at 8, the first call runs with 0 and a call reached through nine
            // nested referrals returns null at once, so at most nine levels are queried.
            if (referrals > MaxReferrals) return null;
            //创建查询请求
            DnsMessage queryMessage = DnsMessage.StandardQuery();
            // The query leaves IsRecursionDesired false, so servers reply without recursing and
            // this method follows their referrals itself.
            DnsQuery queryRecord = new DnsQuery(domainName, queryType);//查询记录
            queryMessage.Queries.Add(queryRecord);

            byte[] queryIP = DnsMessageCoder.EncodeDnsMessage(queryMessage);

            try
            {
                // A null buffer, from a timeout or socket failure, falls straight through to the
                // null result.
                byte[] answerIP = QueryServer(queryIP, dnsServer);
                if (answerIP != null)
                {
                    DnsMessage answer = DnsMessageCoder.DecodeDnsMessage(answerIP);
                    // A reply whose ID differs from the query's random ID is treated as not
                    // belonging to it and ignored.
                    if (answer.ID == queryMessage.ID)
                    {
                        // Any answer record counts as success, even one of another type or owner
                        // name, so the returned entry can carry empty lists.
                        if (answer.Answers.Count > 0)
                        {
                            //收件人域名解析
                            IPHostEntry record = new IPHostEntry();
                            record.HostName = domainName;
                            // Query types other than Address and MailExchange return an entry
                            // holding only HostName.
                            if (queryType == QueryType.Address)
                            {
                                record.AddressList = GetAddressList(domainName, answer);
                            }
                            else if (queryType == QueryType.MailExchange)
                            {
                                // MX host names become Aliases, and their A records from the
                                // additional section become AddressList.
                                record.Aliases = GetMailExchangeAliases(domainName, answer);
                                record.AddressList = GetAddressList(answer, new List<string>(record.Aliases));
                            }
                            return record;
                        }
                        else if (answer.AuthorityRecords.Count > 0)
                        {
                            // A referral has no answers but authority records, for example a root
                            // server naming the servers of the top-level domain; each named server
                            // is asked in turn with the depth raised by one, and the first
                            // non-null result is returned.
                            foreach (IPAddress dnsServer2 in GetAuthorityServers(answer))
                            {
                                //到授权服务器处继续查询
                                IPHostEntry record = GetIPHostEntry(domainName, queryType, dnsServer2, referrals + 1);
                                if (record != null) return record;
                            }
                        }
                    }
                }
            }
            catch { }
            // Decoding errors and resolver exceptions also end here as null, letting the caller's
            // loop move on to the next server.
            return null;
        }
        /// <summary>
        /// 获取记录名的别名列表
        /// </summary>
        /// <param name="domainName">域名</param>
        /// <param name="answer">查询返回结果</param>
        /// <returns>别名列表</returns>
        private static string[] GetMailExchangeAliases(string domainName, DnsMessage answer)
        {
            // Preference values are ignored, and host names keep the order of the answer section.
            List<string> result = new List<string>();
            foreach (DnsResource record in answer.Answers)
            {
                if (record.QueryType == QueryType.MailExchange && record.Name == domainName)
                {
                    // The cast holds because DecodeRecordContent stores a MailExchange as Content
                    // for every record of that type.
                    MailExchange mx = (MailExchange)record.Content;
                    result.Add(mx.HostName);
                }
            }
            return result.ToArray();
        }
        /// <summary>
        /// 获取权威名字服务器的IP列表
        /// </summary>
        /// <param name="answer">查询返回结果</param>
        /// <returns>权威名字服务器列表</returns>     
        private static IPAddress[] GetAuthorityServers(DnsMessage answer)
        {
            // Only NS records are used, each Content being the server name read by ReadDomainName.
            // If the additional section exists but holds no A record for these names, an empty
            // array comes back and the referral yields nothing.
            List<string> authorities = new List<string>();
            //获取授权记录
            foreach (DnsResource record in answer.AuthorityRecords)
            {
                if (record.QueryType == QueryType.NameServer)
                {
                    string authority = (string)record.Content;
                    authorities.Add(authority);
                }
            }
            //获取授权服务器列表
            if (answer.AdditionalRecords.Count > 0)
                return GetAddressList(answer, authorities);
            else//查询授权服务器获取IP
            {
                // Without additional records each NS name is resolved through the system resolver;
                // a name it cannot resolve makes Dns.GetHostAddresses throw, which
                // GetIPHostEntry's catch turns into null.
                List<IPAddress> ips = new List<IPAddress>();
                foreach (string authority in authorities)
                    ips.AddRange(Dns.GetHostAddresses(authority));
                return ips.ToArray();
            }
        }

        /// <summary>
        /// 获取记录名指向的IP列表
        /// </summary>
        /// <param name="answer">查询返回结果</param>
        /// <param name="authorities">域名列表</param>
        /// <returns>IP列表</returns>
        private static IPAddress[] GetAddressList(DnsMessage answer, List<string> authorities)
        {
            // Keeps A records from the additional section whose owner name is in the given list;
            // List.Contains compares ordinally, so "NS1.A.ORG" does not match "ns1.a.org".
            List<IPAddress> result = new List<IPAddress>();
            foreach (DnsResource record in answer.AdditionalRecords)
            {
                if (record.QueryType == QueryType.Address && authorities.Contains(record.Name))
                {
                    IPAddress ip = new IPAddress((byte[])record.Content);
                    result.Add(ip);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// 获取域名记录
        /// </summary>
        /// <param name="domainName">域名</param>
        /// <returns>域名记录</returns>       
        public static IPHostEntry GetIPHostEntry(string domainName)
        {
            // An A-record lookup using the same server order as the MX path.
            return GetIPHostEntry(domainName, QueryType.Address, FindDnsServers());
        }

        /// <summary>
        /// 获取根域名服务器的IP列表
        /// </summary>
        /// <returns>IP列表</returns>
        private static List<IPAddress> GetRootDnsServers()
        {
            // A fixed list of six addresses, asked after any local servers; it is built once when
            // the static field is initialized and never refreshed.
            return new List<IPAddress>{
                IPAddress.Parse("128.8.10.90"),
                IPAddress.Parse("192.203.230.10"),
                IPAddress.Parse("192.36.148.17"),
                IPAddress.Parse("192.58.128.30"),
                IPAddress.Parse("193.0.14.129"),
                IPAddress.Parse("202.12.27.33")
            };
        }



        /// <summary>
        /// 获取本机配置的域名服务器
        /// </summary>
        /// <returns>域名服务器列表</returns> 
        private static string[] FindDnsServers()
        {
            // Reads the Windows registry, so lookups depend on the TCP/IP parameters key; a
            // missing key or an empty NameServer value returns null.
            Microsoft.Win32.RegistryKey hkml = Microsoft.Win32.Registry.LocalMachine;
            string tcpipPath = @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters";
            Microsoft.Win32.RegistryKey tcpip = hkml.OpenSubKey(tcpipPath);
            if (tcpip == null) return null;
            string servers = (string)tcpip.GetValue("NameServer");
            // Both the subkey and the LocalMachine root key are closed before the value is parsed.
            tcpip.Close(); hkml.Close();
            if (string.IsNullOrEmpty(servers)) return null;
            return servers.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        }
        #endregion

        /// <summary>
        /// Dns查询类型
        /// </summary>
        public enum QueryType
        {
            /// <summary>
            /// The values are the numeric record type codes written to and read from the wire;
            /// UnKnown sits outside them. Only Address, NameServer, CanonicalName and MailExchange
            /// get a decoder in DecodeRecordContent.
            /// </summary>
            Address = 1,        //主机地址
            NameServer = 2,     //名字服务器
            CanonicalName = 5,  //规范名
            StartOfAuthorityZone = 6,//授权域的开始
            WellKnownService = 11,  //熟知服务
            Pointer = 12,
            HostInfo = 13,          //主机信息
            MailInfo = 14,          //邮件服务器信息
            MailExchange = 15,      //邮件交换
            Text = 16,              //文本字符串
            UnKnown = 9999,
        }

        /// <summary>
        /// Dns查询内容
        /// </summary>
        public class DnsQuery
        {
            /// <summary>
            /// 查询的域名
            /// </summary>
            public string DomainName;
            /// <summary>
            /// 查询类型
            /// </summary>
            public QueryType QueryType;
            /// <summary>
            /// 查询的类
            /// </summary>
            public QueryClass QueryClass;
            /// <summary>
            /// 创建查询对象
            /// </summary>
            /// <param name="domainName">要查询的域名</param>
            /// <param name="qtype">查询类型</param>
            public DnsQuery(string domainName, QueryType qtype)
            {
                // This form always uses class Internet; the three-argument form carries the class
                // read back from a reply.
                DomainName = domainName;
                this.QueryType = qtype;
                this.QueryClass = QueryClass.Internet;
            }
            /// <summary>
            /// 创建查询对象
            /// </summary>
            /// <param name="domainName">要查询的域名</param>
            /// <param name="qtype">查询类别</param>
            /// <param name="qclass">查询类</param>
            public DnsQuery(string domainName, QueryType qtype, QueryClass qclass)
            {
                DomainName = domainName;
                this.QueryType = qtype;
                this.QueryClass = qclass;
            }
        }

        /// <summary>
        /// Dns资源记录
        /// </summary>
        public class DnsResource
        {
            /// <summary>
            /// The owner name as decoded, labels joined by dots with no trailing dot.
            /// </summary>
            public string Name;
            public QueryType QueryType;
            public QueryClass QueryClass;
            /// <summary>
            /// Read as a signed 32-bit value by ReadInt32BE.
            /// </summary>
            public int TimeToLive;      //生存时间
            /// <summary>
            /// ReadResourceRecord checks that decoding the content consumed exactly this many
            /// bytes.
            /// </summary>
            public ushort DataLength;   //数据长度

            /// <summary>
            /// Filled only for types without a decoder; EncodeDnsResource writes it verbatim after
            /// DataLength.
            /// </summary>
            public byte[] Data;         //数据内容
            /// <summary>
            /// A 4-byte array for Address, a name string for NameServer and CanonicalName, a
            /// MailExchange for MailExchange, and null for every other type.
            /// </summary>
            public object Content;      //解码的内容
        }

        /// <summary>
        /// Dns消息类
        /// </summary>
        public class DnsMessage
        {
            /// <summary>
            /// One generator is shared by every message ID, so GenerateID locks it around each use.
            /// </summary>
            static readonly System.Security.Cryptography.RandomNumberGenerator m_Rng = System.Security.Cryptography.RandomNumberGenerator.Create();

            /// <summary>
            /// 产生消息ID
            /// </summary>
            /// <returns>消息ID</returns>
            internal static ushort GenerateID()
            {
                byte[] bytes = new byte[2];
                lock (m_Rng)
                {
                    m_Rng.GetBytes(bytes);
                }
                // Two random bytes are combined big-endian: 0x12 and 0x34 give 0x1234, which is
                // 4660; any value from 0 to 65535 can come out.
                return (ushort)((bytes[0] << 8) | bytes[1]);
            }
            /// <summary>
            /// 创建Dns标准查询
            /// </summary>
            /// <returns>Dns标准查询</returns>
            public static DnsMessage StandardQuery()
            {
                // Every flag besides type and kind keeps its default, so a standard query encodes
                // the flag word 0.
                return new DnsMessage()
                {
                    ID = GenerateID(),                  //消息ID
                    Type = MessageType.Query,           //消息类型 - 查询
                    QueryKind = QueryKind.StandardQuery, //查询类型 - 标准查询
                };
            }
            /// <summary>
            /// 创建Dns转换查询
            /// </summary>
            /// <returns>Dns转换查询</returns>
            public static DnsMessage InverseQuery()
            {
                // Kind 1 is shifted into bits 11 to 14, so this query's flag word is 0x0800.
                return new DnsMessage()
                {
                    ID = GenerateID(),                  //消息ID
                    Type = MessageType.Query,           //消息类型 - 查询
                    QueryKind = QueryKind.InverseQuery, //查询类型 - 转换查询
                };
            }
            /// <summary>
            /// 消息ID
            /// </summary> 
            public ushort ID;
            /// <summary>
            /// 消息类型
            /// </summary>        
            public MessageType Type;
            /// <summary>
            /// 查询类型
            /// </summary>  
            public QueryKind QueryKind;
            /// <summary>
            /// 是否为权威的答复
            /// </summary>         
            public bool IsAuthoritativeAnswer;
            /// <summary>
            /// 是否是可截断的
            /// </summary>       
            public bool IsTruncated;
            /// <summary>
            /// 是否请求递归的查询
            /// </summary>          
            public bool IsRecursionDesired;
            /// <summary>
            /// 是否支持递归查询
            /// </summary>    
            public bool IsRecursionAvailable;
            /// <summary>
            /// 响应类型
            /// </summary>  
            public ResponseCode ResponseCode;
            /// <summary>
            /// 查询队列
            /// </summary>
            public List<DnsQuery> Queries = new List<DnsQuery>();
            /// <summary>
            /// 响应队列
            /// </summary>
            public List<DnsResource> Answers = new List<DnsResource>();
            /// <summary>
            /// 权威服务器响应队列
            /// </summary>
            public List<DnsResource> AuthorityRecords = new List<DnsResource>();
            /// <summary>
            /// 额外信息队列
            /// </summary>
            public List<DnsResource> AdditionalRecords = new List<DnsResource>();

        }

        /// <summary>
        /// 消息类型
        /// </summary>
        public enum MessageType
        {
            /// <summary>
            /// Response sets bit 15 of the flag word; Query leaves it clear.
            /// </summary>
            Query = 0,  //查询
            Response = 1//响应
        }

        /// <summary>
        /// 查询类型
        /// </summary>
        public enum QueryKind
        {
            /// <summary>
            /// These values are shifted into bits 11 to 14 of the flag word and read back from bits
            /// 3 to 6 of byte 2.
            /// </summary>
            StandardQuery = 0,//标准查询
            InverseQuery = 1, //反向查询
            ServerStatus = 2  //服务器状态请求
        }

        /// <summary>
        /// 查询的类
        /// </summary>
        public enum QueryClass
        {
            /// <summary>
            /// The numeric class codes written after the type in each query and record.
            /// </summary>
            Internet = 1,//互联网
            Chaos = 3,//混乱类型
            Hesiod = 4//黑锡奥得类型
        }

        /// <summary>
        /// 响应类型
        /// </summary>
        public enum ResponseCode
        {
            /// <summary>
            /// Stored in the low four bits of the flag word, which decoding reads from the low
            /// nibble of byte 3.
            /// </summary>
            NoError = 0,      //无错误
            FormatError = 1,  //格式错误
            ServerFailure = 2,//服务器错误
            NameError = 3,    //名字不存在
            NotImplemented = 4,//功能未实现
            Refused = 5,       //拒绝服务
        }


        /// <summary>
        /// 邮件交换器资源记录
        /// </summary>
        public class MailExchange
        {
            /// <summary>
            /// Decoded from the reply, but nothing in the lookup orders hosts by it.
            /// </summary>
            public ushort Preference;//首选项
            public string HostName;  //主机名
        }

        #region 消息编解码

        /// <summary>
        /// Dns消息编解码类
        /// </summary>
        internal class DnsMessageCoder
        {
            /// <summary>
            /// 编码Dns消息
            /// </summary>
            /// <param name="message">消息</param>
            /// <returns>消息数据</returns>
            public static byte[] EncodeDnsMessage(DnsMessage message)
            {
                // Sections follow the header in the same order as the counts written by
                // EncodeHeader, so a decoder walking those counts stays aligned.
                MemoryStream mem = new MemoryStream(512);
                BinaryWriter writer = new BinaryWriter(mem);

                //头部
                byte[] header = EncodeHeader(message);
                writer.Write(header);
                //查询队列
                foreach (DnsQuery query in message.Queries)
                    writer.Write(EncodeDnsQuery(query));
                //应答队列
                foreach (DnsResource record in message.Answers)
                    writer.Write(EncodeDnsResource(record));
                //授权队列
                foreach (DnsResource record in message.AuthorityRecords)
                    writer.Write(EncodeDnsResource(record));
                //附加队列
                foreach (DnsResource record in message.AdditionalRecords)
                    writer.Write(EncodeDnsResource(record));

                // ToArray returns only the bytes written, not the 512-byte initial capacity.
                return mem.ToArray();
            }


            /// <summary>
            /// 编码Dns消息的头部
            /// </summary>
            /// <param name="message">消息</param>
            /// <returns>头部数据</returns>
            public static byte[] EncodeHeader(DnsMessage message)
            {
                MemoryStream mem = new MemoryStream(12);//消息的头部为96bit，12字节
                BinaryWriter writer = new BinaryWriter(mem);

                WriteUInt16BE(writer, message.ID);
                // Worked example: a response with RD and RA set and response code 3 gives 0x8000 |
                // 0x0100 | 0x0080 | 3 = 0x8183.
                int flag = (int)message.ResponseCode;
                if (message.IsRecursionAvailable) flag |= (1 << 7);
                if (message.IsRecursionDesired) flag |= (1 << 8);
                if (message.IsTruncated) flag |= (1 << 9);
                if (message.IsAuthoritativeAnswer) flag |= (1 << 10);
                flag |= ((int)message.QueryKind << 11);
                if (message.Type == MessageType.Response) flag |= (1 << 15);

                WriteUInt16BE(writer, (ushort)flag);
                // Counts are cast to ushort, so a section above 65535 entries would wrap.
                WriteUInt16BE(writer, (ushort)message.Queries.Count);
                WriteUInt16BE(writer, (ushort)message.Answers.Count);
                WriteUInt16BE(writer, (ushort)message.AuthorityRecords.Count);
                WriteUInt16BE(writer, (ushort)message.AdditionalRecords.Count);

                return mem.ToArray();
            }

            /// <summary>
            /// 编码Dns查询
            /// </summary>
            /// <param name="query">查询</param>
            /// <returns>查询数据</returns>
            public static byte[] EncodeDnsQuery(DnsQuery query)
            {
                MemoryStream mem = new MemoryStream(256);
                BinaryWriter writer = new BinaryWriter(mem);

                // Each label gets a one-byte length prefix: "a.bc" becomes 01 'a' 02 'b' 'c' 00.
                // No compression is applied when encoding.
                string[] items = query.DomainName.Split('.');
                foreach (string item in items)
                {
                    writer.Write((byte)item.Length);
                    writer.Write(Encoding.ASCII.GetBytes(item));
                }
                // The zero byte is the empty root label that ends the name.
                writer.Write((byte)0);
                WriteUInt16BE(writer, (ushort)query.QueryType);
                WriteUInt16BE(writer, (ushort)query.QueryClass);

                return mem.ToArray();
            }
            /// <summary>
            /// 编码Dns资源记录
            /// </summary>
            /// <param name="record">资源记录</param>
            /// <returns>资源记录数据</returns>
            public static byte[] EncodeDnsResource(DnsResource record)
            {
                MemoryStream mem = new MemoryStream(256);
                BinaryWriter writer = new BinaryWriter(mem);

                // Names are encoded the same way as in EncodeDnsQuery, without compression.
                string[] items = record.Name.Split('.');
                foreach (string item in items)
                {
                    writer.Write((byte)item.Length);
                    writer.Write(Encoding.ASCII.GetBytes(item));
                }
                writer.Write((byte)0);
                WriteUInt16BE(writer, (ushort)record.QueryType);
                WriteUInt16BE(writer, (ushort)record.QueryClass);
                WriteInt32BE(writer, record.TimeToLive);
                WriteUInt16BE(writer, record.DataLength);
                // DataLength is written as stored, not recomputed from Data, so the two must
                // agree.
                writer.Write(record.Data);

                return mem.ToArray();
            }

            /// <summary>
            /// 解码消息数据
            /// </summary>
            /// <param name="msgData">消息数据</param>
            /// <returns>Dns消息</returns>
            public static DnsMessage DecodeDnsMessage(byte[] msgData)
            {
                DnsMessage message = new DnsMessage();

                // The ID occupies the first two bytes, big-endian, and is compared with the
                // query's ID by the caller.
                message.ID = (ushort)((msgData[0] << 8) | msgData[1]);
                // Byte 2 holds the response bit in bit 7 and the kind in bits 3 to 6, so 0x81
                // gives Response and StandardQuery; the AA, TC, RD and RA bits are not copied, so
                // those fields stay false.
                message.Type = (MessageType)(msgData[2] >> 7);
                message.QueryKind = (QueryKind)((msgData[2] >> 3) & 0x0F);
                message.ResponseCode = (ResponseCode)(msgData[3] & 0x0F);

                MemoryStream stream = new MemoryStream(msgData);
                // Starting at 4 skips the ID and flag bytes already taken straight from the array.
                stream.Position = 4;
                BinaryReader reader = new BinaryReader(stream);
                int queryCount = ReadUInt16BE(reader);
                int answerCount = ReadUInt16BE(reader);
                int authorityCount = ReadUInt16BE(reader);
                int additionalCount = ReadUInt16BE(reader);

                // Echoed queries must be read even though they are not used, so the stream reaches
                // the answer records.
                for (int i = 0; i < queryCount; i++)
                    message.Queries.Add(ReadDnsQuery(reader));
                for (int i = 0; i < answerCount; i++)
                    message.Answers.Add(ReadResourceRecord(reader));
                for (int i = 0; i < authorityCount; i++)
                    message.AuthorityRecords.Add(ReadResourceRecord(reader));
                for (int i = 0; i < additionalCount; i++)
                    message.AdditionalRecords.Add(ReadResourceRecord(reader));

                return message;
            }
            /// <summary>
            /// 读取一个Dns查询
            /// </summary>
            /// <param name="reader">读取器</param>
            /// <returns>Dns查询</returns>
            public static DnsQuery ReadDnsQuery(BinaryReader reader)
            {
                string domainName = ReadDomainName(reader);
                QueryType qtype = (QueryType)ReadUInt16BE(reader);
                QueryClass qclass = (QueryClass)ReadUInt16BE(reader);
                return new DnsQuery(domainName, qtype, qclass);
            }
            /// <summary>
            /// 读取一个Dns资源记录
            /// </summary>
            /// <param name="reader">读取器</param>
            /// <returns>Dns资源记录</returns>
            public static DnsResource ReadResourceRecord(BinaryReader reader)
            {
                DnsResource record = new DnsResource();
                record.Name = ReadDomainName(reader);
                record.QueryType = (QueryType)ReadUInt16BE(reader);
                record.QueryClass = (QueryClass)ReadUInt16BE(reader);
                record.TimeToLive = ReadInt32BE(reader);
                record.DataLength = ReadUInt16BE(reader);
                // The start of the content is kept so the length check can measure it; an A record
                // whose DataLength is not 4 fails that check and throws.
                long startPos = reader.BaseStream.Position;
                DecodeRecordContent(record, reader);
                if (reader.BaseStream.Position != (startPos + (long)record.DataLength))
                    throw new Exception("Error in decoding content of ResourceRecord");
                return record;
            }

            /// <summary>
            /// 根据资源记录类型解码数据区的内容
            /// </summary>
            /// <param name="record">要解码的资源记录</param>
            /// <param name="reader">从响应缓冲读取记录的读取器</param>
            private static void DecodeRecordContent(DnsResource record, BinaryReader reader)
            {
                switch (record.QueryType)
                {
                    case QueryType.Address://地址
                        // Always reads four bytes, whatever DataLength says; a mismatch is caught
                        // by the position check.
                        record.Content = reader.ReadBytes(4);
                        break;
                    case QueryType.NameServer://名字服务器
                    case QueryType.CanonicalName:
                        // Names in record data may end in a compression pointer; ReadDomainName
                        // then stops right after the 2-byte pointer, so the position still lands
                        // at the end of the data.
                        record.Content = ReadDomainName(reader);
                        break;
                    case QueryType.MailExchange://邮件交换
                        record.Content = ReadMailExchange(reader);
                        break;

                    default:
                        // Content stays null for these types, and the raw bytes are kept instead.
                        record.Data = reader.ReadBytes(record.DataLength);
                        break;
                }
            }
            /// <summary>
            /// 读取邮件交换器资源记录
            /// </summary>
            /// <param name="reader">从响应缓冲读取记录的读取器</param>
            /// <returns>邮件交换器资源记录</returns>
            private static MailExchange ReadMailExchange(BinaryReader reader)
            {
                // Object initializers run in order, so Preference is read before the host name,
                // matching their order in the record.
                return new MailExchange()
                {
                    Preference = ReadUInt16BE(reader),
                    HostName = ReadDomainName(reader)
                };
            }

            /// <summary>
            /// 从资源缓冲读取域名
            /// </summary>
            /// <param name="reader">从资源缓冲读取数据的读取器</param>
            /// <returns>域名</returns>
            private static string ReadDomainName(BinaryReader reader)
            {
                StringBuilder result = new StringBuilder();
                // A compression pointer must lead back before the name that holds it, so that
                // following pointers always ends.
                long start = reader.BaseStream.Position;
                // A zero length byte is an empty name, returned as "".
                byte len = reader.ReadByte();
                while (len > 0)
                {
                    // Lengths up to 63 are plain labels whose bytes follow.
                    if (len <= 0x3F)//00111111
                    {
                        byte[] itemBytes = reader.ReadBytes(len);
                        string itemString = Encoding.ASCII.GetString(itemBytes);
                        result.Append(itemString);
                    }
                    else if ((len & 0xC0) == 0xC0)//11000000
                    {
                        byte low = reader.ReadByte();
                        // The pointer is the low 6 bits of the first byte and all 8 of the next:
                        // 0xC0 0x0C gives offset 12, the first byte after the header.
                        int pointer = ((len & 0x3F) << 8) | low;
                        if (pointer >= start)
                            throw new Exception("Error in decoding domain name: compression pointer does not point back");
                        result.Append(ReadPointedDomainName(reader, pointer));
                        // A pointer always ends the name, since the pointed-to name carries its
                        // own terminator.
                        break;
                    }
                    // Labels are joined with '.', and the closing zero byte ends the loop without
                    // a trailing dot.
                    len = reader.ReadByte();
                    if (len > 0)
                        result.Append('.');
                }
                return result.ToString();
            }

            /// <summary>
            /// 读取指针指向的字符串值
            /// </summary>
            /// <param name="reader">从资源缓冲读取数据的读取器</param>
            /// <param name="offset">指向资源缓冲中的字符串的地址</param>
            /// <returns>域名</returns>
            private static string ReadPointedDomainName(BinaryReader reader, int offset)
            {
                // The position is restored so the caller continues right after the 2-byte pointer.
                long origPos = reader.BaseStream.Position;
                reader.BaseStream.Position = offset;
                string result = ReadDomainName(reader);
                reader.BaseStream.Position = origPos;
                return result;
            }

            /// <summary>
            /// 向数据流写入一个UInt16值(大端格式)
            /// </summary>
            /// <param name="writer">数据流写入器</param>
            /// <param name="value">要写入的值</param>
            private static void WriteUInt16BE(BinaryWriter writer, ushort value)
            {
                // BitConverter uses the machine's byte order, so writing index 1 then 0 gives
                // big-endian output on little-endian hosts: 0x1234 becomes 0x12, 0x34.
                byte[] values = BitConverter.GetBytes(value);
                writer.Write(values[1]);
                writer.Write(values[0]);
            }
            /// <summary>
            /// 向数据流写入一个Int32值(大端格式)
            /// </summary>
            /// <param name="writer">数据流写入器</param>
            /// <param name="value">要写入的值</param>
            private static void WriteInt32BE(BinaryWriter writer, int value)
            {
                // Same reversal for four bytes: 3600 (0x00000E10) is written as 00 00 0E 10 on a
                // little-endian host.
                byte[] values = BitConverter.GetBytes(value);
                writer.Write(values[3]);
                writer.Write(values[2]);
                writer.Write(values[1]);
                writer.Write(values[0]);
            }
            /// <summary>
            /// 从数据流读取一个UInt16值(大端格式)
            /// </summary>
            /// <param name="reader">数据流读取器</param>
            /// <returns>值</returns>
            private static ushort ReadUInt16BE(BinaryReader reader)
            {
                byte high = reader.ReadByte();
                byte low = reader.ReadByte();
                // High byte first: 0x01, 0x00 gives 256.
                return (ushort)((high << 8) | low);
            }
            /// <summary>
            /// 从数据流读取一个Int32值(大端格式)
            /// </summary>
            /// <param name="reader">数据流读取器</param>
            /// <returns>值</returns>
            private static int ReadInt32BE(BinaryReader reader)
            {
                byte byte4 = reader.ReadByte();
                byte byte3 = reader.ReadByte();
                byte byte2 = reader.ReadByte();
                byte byte1 = reader.ReadByte();
                // Bytes 00 00 0E 10 give 3600; a first byte of 0x80 or above yields a negative
                // value.
                return (byte4 << 24) | (byte3 << 16) | (byte2 << 8) | byte1;
            }
        }

        #endregion

    }
}
