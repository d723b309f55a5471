/*
 * Copies an HTML template from one stream to another byte by byte. Markers of the form
 * <!--#word--> are replaced with texts registered through AddReplacement, and <!--#include
 * virtual="file"--> is replaced with that file's content. Both checks start only at a '<' byte and
 * rewind the input on a miss, so the input must be seekable.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace QuameTix.Newsreader
{
	internal class clsTemplate
	{
		private Hashtable prWordList = new Hashtable();

		internal clsTemplate()
		{}

		internal void Dispose()
		{
			if(prWordList != null)
			{
				prWordList.Clear();
				prWordList = null;
			}
		}

		internal void AddReplacement(string p_word, string p_replace)
		{
			// Hashtable.Add throws on a duplicate key, so each word can be registered only once
			// per instance.
			prWordList.Add(p_word, p_replace);
		}

		internal void ProcessFile(Stream fin, Stream fout)
		{            
			int c;

            while((c = fin.ReadByte()) != -1)
			{
				byte lb = (byte)c;
		
				if(lb == '<')
				{
					// search for match coded words
					bool found = false;

					// Every key is tried from the current position; a miss rewinds the input, and
					// a hit consumes the marker and writes its text.
					foreach(string key in prWordList.Keys)
					{
						bool res = CheckForWordAndWrite(fin, fout, "<!--#"+key+"-->", (string) prWordList[key], lb);
                        if (!found)
                        {
                            if (res == true) { found = true; }
                        }
					}
					
					// search for includes
                    if (!found)
                    {
                        // With no word matched, this either expands an include or writes the '<'
                        // itself, so the byte is never lost.
                        CheckForIncludeAndInsert(fin, fout, lb);
                    }
				}
				else
				{
					fout.WriteByte(lb);
				}
			}
			
			fout.Flush();			
		}

		private void CheckForIncludeAndInsert(Stream si, Stream so, byte first)
		{	
			long spos= si.Position;
		    // 21 is the exact length of !--#include virtual=" following the '<', compared ignoring
		    // case.
		    byte[] buffer= new byte[21];
		    si.Read(buffer, 0, 21);
            StringBuilder sbFilename = new StringBuilder();
            string include = Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            byte lb = 0;
			if (String.Compare("!--#include virtual=\"",include, true) == 0)
		    {
                int c;
                while ((c = si.ReadByte()) != -1)
				{
					lb = (byte)c;
					if(lb == '\"') { break; }
					sbFilename.Append((char)lb);
				}
                string fn = sbFilename.ToString();
                Stream csinc = frm1000Kilder.AppResources.getTemplate(fn);
                if (csinc == null)
                {
                    // Not an embedded template, so the name is resolved in the entry assembly's
                    // folder; if that file is missing too, nothing is written.
                    fn = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), fn);
                    if (File.Exists(fn))
                    {
                        csinc = File.OpenRead(fn);
                    }
                }
                if (csinc != null)
                {
                    int len;
                    while((len = csinc.Read(buffer,0,buffer.Length))>0) { so.Write(buffer, 0, len); }
					csinc.Close();
                }
				csinc = null;
                // Skips the three bytes after the closing quote, which in <!--#include
                // virtual="menu.html"--> are the comment end.
                si.Position += 3;
            } 
			else
			{
                so.WriteByte(first);
                si.Position = spos;
            }
		}

		private bool CheckForWordAndWrite(Stream si, Stream so, string word, string replace, byte first)
		{
			bool found = false;

			int len = word.Length;
			long spos = si.Position;
		    byte[] buffer = new byte[len];

		    buffer[0] = first;
		    // The '<' already read fills the first byte, so only the rest of the marker is read.
		    si.Read(buffer, 1, word.Length-1);
		    string read = Encoding.ASCII.GetString(buffer);
		    buffer = null;
		    if(String.Compare(word, read, true) == 0)
		    {
                // ISO-8859-1 gives one byte per character, so replace.Length is also the byte
                // count.
                so.Write(Encoding.GetEncoding("iso-8859-1").GetBytes(replace), 0, replace.Length);
				found = true;
		    }
		    else 
			{
				si.Position = spos;
				found = false;
			}

			return found;
		}
	}
}
