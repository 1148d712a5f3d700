/*
 * Parses an SCL file with a forward-only XmlReader into the IED model. isSelGooseTransMethod
 * chooses between the SEL GOOSE subscription view and the control-block view. ReadSCD finds the
 * SCL root, reads its Header and hands each IED to processIedElement, which descends through
 * AccessPoint, Server, LDevice and LN0/LN by a chain of process methods, one per element level.
 * Each of those methods records its element's Depth, reads until the depth falls back, acts only
 * on direct children and passes anything else to skipThisElement. So each returns with the reader
 * on its own end tag, and the caller's next Read lands on the following sibling. Results build up
 * in Ied, SelGseDevices and the nGoose, nSV, nSelGoose and nSelGoosePoints counters.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace AppSCD
{
    /// <summary>
    /// All parsing happens in the constructor, and nothing in this class resets the lists or
    /// counters, so a later public call to AddGooseSubscriptionToSelGseDevices extends the same
    /// totals.
    /// </summary>
    public class SCD
    {
        /// <summary>
        /// The IEDs treated as this device's own. In SEL mode they choose which IED elements are
        /// parsed; otherwise a GOOSE or SV block is kept only if one of its IEDName entries equals
        /// one of them. The list reference is stored as passed.
        /// </summary>
        public List<string> SelfIEDNames { get; private set; }
        public string SCLVersion { get; set; } = "";
        public string SCLRevision { get; set; } = "";
        public string HeaderId { get; set; } = "";
        public string HeaderVersion { get; set; } = "";
        public string HeaderRevision { get; set; } = "";
        public List<IED> Ied = new List<IED>();
        /// <summary>
        /// nGoose and nSV count kept control blocks, each at most once however many of its IEDName
        /// entries match. nSelGoose counts the distinct subscriptions in SelGseDevices, and
        /// nSelGoosePoints sums their nPoints.
        /// </summary>
        public int nGoose = 0;
        public int nSelGoose = 0;
        public int nSelGoosePoints = 0;
        public int nSV = 0;
        /// <summary>
        /// Deduplicated across all IEDs with esel_GooseSubscription.Equal, so a block seen from two
        /// own IEDs is stored once, from whichever IED is read first.
        /// </summary>
        public List<esel_GooseSubscription> SelGseDevices = new List<esel_GooseSubscription>();

        /// <summary>
        /// SelfIEDNames is assigned before ReadSCD because the per-element methods consult it while
        /// reading.
        /// </summary>
        public SCD(string filePath, List<string> selfIedNames, bool isSelGooseTransMethod)
        {
            SelfIEDNames = selfIedNames;
            ReadSCD(filePath, isSelGooseTransMethod);
        }
        private void ReadSCD(string filePath, bool isSelGooseTransMethod)
        {
            // File and XML errors come out of Create or Read as exceptions, are not caught here,
            // and so leave the constructor.
            using (XmlReader r = XmlReader.Create(filePath))
            {
                while (r.Read())
                {
                    // IsStartElement first calls MoveToContent, so it can step over whitespace and
                    // comments; only the element it stops on is tested.
                    if (!r.IsStartElement())
                        continue;

                    if (r.Name == "SCL")
                    {
                        SCLVersion = r.GetAttribute("version") ?? "";
                        SCLRevision = r.GetAttribute("revision") ?? "";
                        // An empty root has no content, so parsing ends with just the two version
                        // fields set.
                        if (r.IsEmptyElement)
                            return;

                        int depth0 = r.Depth;
                        while (r.Read() && r.Depth > depth0)
                        {
                            // Only direct children of SCL (depth0 + 1) are examined. Deeper nodes,
                            // such as the children of an IED not selected below, fail this test
                            // and are passed over one by one.
                            if (!r.IsStartElement() || r.Depth > depth0 + 1) continue;
                            if (r.Name == "Header")
                            {
                                HeaderId = r.GetAttribute("id") ?? "";
                                HeaderVersion = r.GetAttribute("version") ?? "";
                                HeaderRevision = r.GetAttribute("revision") ?? "";
                                // Header content is not needed; skipping it leaves the reader on
                                // its end tag, ready for the next sibling.
                                skipThisElement(r);
                            }
                            else if (r.Name == "IED")
                            {
                                // An empty IED is not handed on: processIedElement's first Read
                                // would land on the next sibling, and the caller's Read would then
                                // step past it.
                                if (r.IsEmptyElement)
                                    continue;
                                // In SEL mode only IEDs named in SelfIEDNames are parsed.
                                // Unmatched IEDs are not skipped explicitly; their descendants sit
                                // deeper than depth0 + 1 and fall to the check above.
                                if (isSelGooseTransMethod)
                                {
                                    string name = r.GetAttribute("name") ?? "";
                                    foreach (string IEDname in SelfIEDNames)
                                    {
                                        if (name == IEDname)
                                            processIedElement(r, isSelGooseTransMethod);
                                    }
                                }
                                else
                                    processIedElement(r, isSelGooseTransMethod);
                            }
                            else
                                skipThisElement(r);
                        }
                        // Only the first SCL element is read; anything after its end tag is
                        // ignored.
                        break;
                    }
                    else
                        skipThisElement(r);
                }
            }
        }

        /// <summary>
        /// Builds one IED from the current start tag, reads its direct children and adds it to Ied
        /// even when nothing inside matched. So in control-block mode every non-empty IED in the
        /// file appears in Ied.
        /// </summary>
        private void processIedElement(XmlReader reader, bool isSelGooseTransMethod)
        {
            IED ied = new IED
            {
                name = reader.GetAttribute("name") ?? "",
                desc = reader.GetAttribute("desc") ?? ""
            };

            int depth1 = reader.Depth;
            while (reader.Read() && reader.Depth > depth1)
            {
                if (!reader.IsStartElement() || reader.Depth > depth1 + 1) continue;
                else if (reader.Name == "Private" & isSelGooseTransMethod)
                {
                    // Only Private elements whose type is exactly SEL_GooseSubscription are
                    // parsed, and only in SEL mode; others are skipped whole.
                    string type = reader.GetAttribute("type") ?? "";
                    if (type == "SEL_GooseSubscription")
                    {
                        processPrivateGooseSubscription(reader , ied);      /* based on type the Private may need to be processed differently */
                    }
                    else
                        skipThisElement(reader); 
                }
                else if (reader.Name == "AccessPoint")
                {
                    if (reader.IsEmptyElement)
                        continue;
                    // processAccessPointElement adds its result to ied.AP itself.
                    processAccessPointElement(reader, isSelGooseTransMethod, ied);
                }
                else
                    skipThisElement(reader);
            }
            // Added after all children are read, so hasOurName is final by this point.
            Ied.Add(ied);
        }

        /// <summary>
        /// Reads each esel:GooseSubscription child of the Private element together with its
        /// esel:GooseRxEntry children, and stamps selfIedName with the owning IED's name. Each
        /// subscription is attached to the IED and also offered to the file-wide SelGseDevices
        /// list.
        /// </summary>
        private void processPrivateGooseSubscription(XmlReader reader, IED ied )
        {
            int depth1s = reader.Depth;
            while (reader.Read() && reader.Depth > depth1s)
            {
                if (!reader.IsStartElement() || reader.Depth > depth1s + 1) continue;
                else if (reader.Name == "esel:GooseSubscription")
                {
                    esel_GooseSubscription xGooseSubscription = new esel_GooseSubscription
                    {
                        selfIedName = ied.name,
                        iedName = reader.GetAttribute("iedName") ?? "",
                        ldInst = reader.GetAttribute("ldInst") ?? "",
                        cbName = reader.GetAttribute("cbName") ?? "",
                        datSet = reader.GetAttribute("datSet") ?? "",
                        appId = reader.GetAttribute("appId") ?? "",
                        goCbRef = reader.GetAttribute("goCbRef") ?? "",
                        datSetRef = reader.GetAttribute("datSetRef") ?? ""
                    };

                    int depth2s = reader.Depth;
                    while (reader.Read() && reader.Depth > depth2s)
                    {
                        if (!reader.IsStartElement() || reader.Depth > depth2s + 1) continue;
                        else if (reader.Name == "esel:GooseRxEntry")
                        {
                            esel_GooseRxEntry xGooseRxEntry = new esel_GooseRxEntry()
                            {
                                tdlString = reader.GetAttribute("tdlString") ?? "",
                            };
                            // This must run before the subscription is counted, because
                            // AddGooseSubscriptionToSelGseDevices sums entry.Type.Count and Type
                            // stays null until then.
                            xGooseRxEntry.ProcessTdlString();
                            xGooseSubscription.esel_GooseRxEntry.Add(xGooseRxEntry);
                        }
                        else
                            skipThisElement(reader);
                    }
                    // The subscription is attached to this IED even when SelGseDevices already
                    // holds an equal one. Per-IED lists can therefore repeat a publisher that the
                    // global list keeps once.
                    ied.esel_GooseSubscription.Add(xGooseSubscription);
                    AddGooseSubscriptionToSelGseDevices(xGooseSubscription);
                }
                else
                    skipThisElement(reader);
            }
        }

        /// <summary>
        /// Adds newSubscription only if no stored entry is Equal to it (same iedName, appId,
        /// goCbRef and datSetRef); a duplicate changes no counter. For an added one, nPoints gains
        /// the number of types over all its rx entries, e.g. entries with 3 and 2 types give 5, and
        /// that total goes into nSelGoosePoints. Every entry's Type must already be filled by
        /// ProcessTdlString.
        /// </summary>
        public void AddGooseSubscriptionToSelGseDevices (esel_GooseSubscription newSubscription)
        {
            // Check if an equal subscription already exists in SelGseDevices
            foreach (var subscription in SelGseDevices)
            {
                if (subscription.Equal (newSubscription)) 
                    return; //subscription already exists
            }
            // Add the new subscription to SelGseDevices
            SelGseDevices.Add(newSubscription);
            nSelGoose++;

            //determine number of points
            foreach (var entry in newSubscription.esel_GooseRxEntry)
            {
                // Adds onto the existing nPoints, which is 0 for a freshly built subscription.
                newSubscription.nPoints += entry.Type.Count;
            }
            nSelGoosePoints += newSubscription.nPoints;
        }

        /// <summary>
        /// Builds one AccessPoint and reads the LDevices of its first non-empty Server. The access
        /// point is added to ied.AP whether or not any LDevice was found.
        /// </summary>
        private void processAccessPointElement(XmlReader reader, bool isSelGooseTransMethod, IED ied)
        {
            AccessPoint ap = new AccessPoint
            {
                name = reader.GetAttribute("name") ?? "",
                desc = reader.GetAttribute("desc") ?? ""
            };
            int depth2 = reader.Depth;
            while (reader.Read() && reader.Depth > depth2)
            {
                if (!reader.IsStartElement() || reader.Depth > depth2 + 1) continue;
                else if (reader.Name == "Server")
                {
                    // An empty Server is passed over without breaking, so a later Server sibling
                    // can still be read.
                    if (reader.IsEmptyElement)
                        continue;

                    int depth3 = reader.Depth;
                    while (reader.Read() && reader.Depth > depth3)
                    {
                        if (!reader.IsStartElement() || reader.Depth > depth3 + 1) continue;
                        else if (reader.Name == "LDevice")
                        {
                            if (reader.IsEmptyElement)
                                continue;
                            processLDeviceElement(reader, isSelGooseTransMethod, ied, ap);
                        }
                        else
                            skipThisElement(reader);
                    }
                    // Leaves after the first Server read. The reader sits on that Server's end
                    // tag; the rest of the access point is deeper than processIedElement's
                    // direct-child level, so its loop passes over it.
                    break;
                }
                else
                    skipThisElement(reader);
            }
            ied.AP.Add(ap);
        }

        /// <summary>
        /// Builds one LDevice. LN0 supplies data sets in both modes, plus either the GOOSE and SV
        /// control blocks (control-block mode) or Inputs (SEL mode). Other LN elements are examined
        /// only in SEL mode, and only for Inputs. ExtRefs from LN0 and every LN end up in the same
        /// ld.ExtRef list.
        /// </summary>
        private void processLDeviceElement(XmlReader reader, bool isSelGooseTransMethod, IED ied, AccessPoint ap)
        {
            LDevice ld = new LDevice
            {
                desc = reader.GetAttribute("desc") ?? "",
                inst = reader.GetAttribute("inst") ?? "",
            };

            int depth4 = reader.Depth;
            while (reader.Read() && reader.Depth > depth4)
            {
                if (!reader.IsStartElement() || reader.Depth > depth4 + 1) continue;
                else if (reader.Name == "LN0")
                {
                    if (reader.IsEmptyElement)
                        continue;
                    // Read only from a non-empty LN0; an empty LN0 leaves lnClass_LN0 empty.
                    ld.lnClass_LN0 = reader.GetAttribute("lnClass") ?? "";

                    int depth5 = reader.Depth;
                    while (reader.Read() && reader.Depth > depth5)
                    {
                        if (!reader.IsStartElement() || reader.Depth > depth5 + 1) continue;
                        else if (reader.Name == "DataSet")
                        {
                            if (reader.IsEmptyElement)
                                continue;
                            // Data sets are kept in both modes, whether or not any control block
                            // names them.
                            processDataSetElement(reader, ied, ap, ld);
                        }
                        else if (reader.Name == "GSEControl" && !isSelGooseTransMethod)
                        {
                            if (reader.IsEmptyElement)
                                continue;
                            // Runs only in control-block mode.
                            processGseControlElement(reader, ied, ap, ld);
                        }
                        else if (reader.Name == "SampledValueControl" && !isSelGooseTransMethod)
                        {
                            if (reader.IsEmptyElement)
                                continue;
                            processSampledValueControlElement(reader, ied, ap, ld);
                        }
                        else if (reader.Name == "Inputs" & isSelGooseTransMethod)
                        {
                            if (reader.IsEmptyElement)
                                continue;
                            processInputsElements(reader, ied, ap, ld);
                        }
                        else
                            skipThisElement(reader);
                    }
                }
                else if (reader.Name == "LN" & isSelGooseTransMethod)
                {
                    if (reader.IsEmptyElement)
                        continue;

                    int depth5 = reader.Depth;
                    while (reader.Read() && reader.Depth > depth5)
                    {
                        if (!reader.IsStartElement() || reader.Depth > depth5 + 1) continue;
                        else if (reader.Name == "Inputs")
                        {
                            if (reader.IsEmptyElement)
                                continue;
                            processInputsElements(reader, ied, ap, ld);
                        }
                        else
                            skipThisElement(reader);
                    }
                }
                else
                    skipThisElement(reader);
            }
            // Added even when nothing inside matched, so ap.LD holds every non-empty LDevice of
            // the Server read.
            ap.LD.Add(ld);
        }

        /// <summary>
        /// Collects each ExtRef child of an Inputs element into ld.ExtRef in document order.
        /// </summary>
        private void processInputsElements(XmlReader reader, IED ied, AccessPoint ap, LDevice ld)
        {
            int depth6 = reader.Depth;
            while (reader.Read() && reader.Depth > depth6)
            {
                if (!reader.IsStartElement() || reader.Depth > depth6 + 1) continue;
                else if (reader.Name == "ExtRef")
                {
                    // intAddr keeps only the text before the first '|': "A|B|C" becomes "A", and a
                    // value without '|' is kept whole. A missing attribute gives an empty string,
                    // because Split returns at least one element.
                    ExtRef extRef = new ExtRef
                    {
                        iedName = reader.GetAttribute("iedName") ?? "",
                        ldInst = reader.GetAttribute("ldInst") ?? "",
                        prefix = reader.GetAttribute("prefix") ?? "",
                        lnClass = reader.GetAttribute("lnClass") ?? "",
                        lnInst = reader.GetAttribute("lnInst") ?? "",
                        doName = reader.GetAttribute("doName") ?? "",
                        daName = reader.GetAttribute("daName") ?? "",
                        intAddr = (reader.GetAttribute("intAddr") ?? "").Split('|')[0],
                        serviceType = reader.GetAttribute("serviceType") ?? "",
                        srcLDInst = reader.GetAttribute("srcLDInst") ?? "",
                        srcLNClass = reader.GetAttribute("srcLNClass") ?? "",
                        srcCBName = reader.GetAttribute("srcCBName") ?? ""
                    };
                    ld.ExtRef.Add(extRef);
                }
                else
                    skipThisElement(reader);
            }
        }

        /// <summary>
        /// Keeps an SV control block only when one of its IEDName children equals an own name. The
        /// first match sets subscribing, counts the block once in nSV and marks the LDevice, access
        /// point and IED. Example: IEDName entries X, A, B with SelfIEDNames {A, B} count one
        /// block, matched on A.
        /// </summary>
        private void processSampledValueControlElement(XmlReader reader, IED ied, AccessPoint ap, LDevice ld)
        {
            SampledValueControl sv = new SampledValueControl
            {
                smvID = reader.GetAttribute("smvID") ?? "",
                desc = reader.GetAttribute("desc") ?? "",
                name = reader.GetAttribute("name") ?? "",
                datSet = reader.GetAttribute("datSet") ?? ""
            };

            int depth6 = reader.Depth;
            while (reader.Read() && reader.Depth > depth6)
            {
                if (!reader.IsStartElement() || reader.Depth > depth6 + 1) continue;
                else if (reader.Name == "IEDName" && !reader.IsEmptyElement)
                {
                    if (sv.subscribing)     // prevent multi IEDName subscriptions for each IEDName
                        continue;
                    // Leaves the reader on this element's end tag.
                    string iedName = reader.ReadString(); //stops on close element tag
                    foreach (var selfName in SelfIEDNames)
                    {
                        if (iedName == selfName)
                        {
                            nSV++;
                            sv.subscribing = true;
                            ld.hasSV = true;
                            ap.hasOurName = true;
                            ied.hasOurName = true;
                            break;  //exit loop SelfIEDNames foreach loop. Only subscribe once then break and check the next IEDName
                        }
                    }
                }
                else
                    skipThisElement(reader);
            }
            // Blocks that never matched are dropped.
            if (sv.subscribing)
                ld.SVC.Add(sv);
        }

        /// <summary>
        /// Same matching as processSampledValueControlElement, but for GOOSE: a kept block adds one
        /// to nGoose and sets ld.hasGoose along with the access point and IED flags.
        /// </summary>
        private void processGseControlElement(XmlReader reader, IED ied, AccessPoint ap, LDevice ld)
        {
            GSEControl goose = new GSEControl
            {
                name = reader.GetAttribute("name") ?? "",
                desc = reader.GetAttribute("desc") ?? "",
                appID = reader.GetAttribute("appID") ?? "",
                datSet = reader.GetAttribute("datSet") ?? ""
            };                            

            int depth6 = reader.Depth;
            while (reader.Read() && reader.Depth > depth6)
            {
                // Once subscribed, later IEDName elements are not read. Their text nodes are
                // deeper than depth6 + 1 and are passed over by this test.
                if (!reader.IsStartElement() || reader.Depth > depth6 + 1) continue;
                else if (reader.Name == "IEDName" && !reader.IsEmptyElement)
                {
                    if (goose.subscribing)     // prevent multi IEDName subscriptions for each IEDName
                        continue; //to next IEDName
                    string iedName = reader.ReadString(); //stops on close element tag
                    foreach (var selfName in SelfIEDNames)
                    {
                        if (iedName == selfName)
                        {
                            nGoose++;
                            goose.subscribing = true;
                            ld.hasGoose = true;
                            ap.hasOurName = true;
                            ied.hasOurName = true;
                            break;  //exit loop SelfIEDNames foreach loop. Only subscribe once then break and check the next IEDName
                        }
                    }
                }
                else
                    skipThisElement(reader);
            }
            // ld.GSEC therefore lists only the blocks whose IEDName list contains an own IED name.
            if (goose.subscribing)
                ld.GSEC.Add(goose);
        }

        /// <summary>
        /// Builds one DataSet from its FCDA children in document order and adds it to ld.DS;
        /// missing attributes become empty strings.
        /// </summary>
        private void processDataSetElement(XmlReader reader, IED ied, AccessPoint ap, LDevice ld)
        {
            DataSet dataSet = new DataSet
            {
                name = reader.GetAttribute("name") ?? "",
                desc = reader.GetAttribute("desc") ?? ""
            };

            int depth6 = reader.Depth;
            while (reader.Read() && reader.Depth > depth6)
            {
                if (!reader.IsStartElement() || reader.Depth > depth6 + 1) continue;
                else if (reader.Name == "FCDA")
                {
                    FCDA fcda = new FCDA
                    {
                        ldInst = reader.GetAttribute("ldInst") ?? "",
                        prefix = reader.GetAttribute("prefix") ?? "",
                        lnClass = reader.GetAttribute("lnClass") ?? "",
                        lnInst = reader.GetAttribute("lnInst") ?? "",
                        doName = reader.GetAttribute("doName") ?? "",
                        daName = reader.GetAttribute("daName") ?? "",
                        fc = reader.GetAttribute("fc") ?? ""
                    };

                    if (fcda.daName == "general")    // SR05B__NodA/LLN0.dataSetGoose1. "general" does not exist. Use "stVal" instead
                        fcda.daName = "stVal";

                    dataSet.FCDA.Add(fcda);
                }
                else
                    skipThisElement(reader);
            }
            ld.DS.Add(dataSet);
        }

        /// <summary>
        /// Moves to the end tag of the current element by reading every node deeper than it. An
        /// empty element returns at once, because it has no end tag and a Read would consume the
        /// next sibling. Either way the reader ends on the element's last node, which is what every
        /// caller's loop expects before its next Read.
        /// </summary>
        private void skipThisElement(XmlReader reader)
        {
            if (reader.IsEmptyElement) return;
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            { }
        }
    }
}
