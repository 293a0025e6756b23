using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Web;
using ICSharpCode.SharpZipLib.Zip;
namespace CalbeRio.SystemModule.Bll
{
	public class FileManager : ObjectBase, IFileManager
	{
		public FileManager(int instanceID, String lang, bool checkRight, String database)
			: base(instanceID, lang, checkRight)
		{
		}
		
		/// <summary>
		/// Execute web service request
		/// </summary>
		/// <param name="context">HTTP context</param>
		/// <returns>Service response</returns>
		public override object ExecuteService(HttpContext context)
		{
			object ret = null;
			string operation = context.Request.QueryString["Operation"];
			if (operation == "CreateFolder")
			{
				string path = context.Request.QueryString["Path"];
				CreateFolder(path);
			}
			else if (operation == "Delete")
			{
				string path = context.Request.QueryString["Path"];
				Delete(path);
			}
			else if (operation == "Rename")
			{
				string from = context.Request.QueryString["From"];
				string to = context.Request.QueryString["To"];
				Rename(from, to);
			}
			else if (operation == "Move")
			{
				string from = context.Request.QueryString["From"];
				string to = context.Request.QueryString["To"];
				Move(from, to);
			}
			else if (operation == "Copy")
			{
				string from = context.Request.QueryString["From"];
				string to = context.Request.QueryString["To"];
				Copy(from, to);
			}
			else if (operation == "Zip")
			{
				string from = context.Request.QueryString["From"];
				string to = context.Request.QueryString["To"];
				Zip(from, to);
			}
			else if (operation == "UnZip")
			{
				string from = context.Request.QueryString["From"];
				string to = context.Request.QueryString["To"];
				UnZip(from, to);
			}
			else
			{
				throw new Exception("lang_header_param");
			}
			return ret;
		}
		
		/// <summary>
		/// Upload to web application root path
		/// </summary>
		/// <param name="fieldName">form field name</param>
		/// <param name="uploadFile">file path getten from web request context</param>
		/// <param name="isLast">indicate whether this is the last file in one upload request</param>
		public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
		{
			string operation = HttpContext.Current.Request.QueryString["Operation"];
			if (operation == "Upload")
			{
				Upload(fieldName, ref uploadFile, isLast);
			}
			else
			{
				throw new Exception("lang_header_param");
			}
		}
		
		#region IFileManager Members
		/// <summary>
		/// Create a folder
		/// </summary>
		/// <param name="path">a path relative to web application root path</param>
		public void CreateFolder(string path)
		{
			if (base.CheckRight)
			{
				ValidateRight("CreateFolder", Guid.Empty);
			}
			path = Manager.MapPath(path);
			if (Directory.Exists(path))
			{
				throw new Exception("lang_folder_already_exist");
			}
			Manager.MakeSureFolderExist(path);
		}
		/// <summary>
		/// delete a file or folder
		/// </summary>
		/// <param name="path">a path relative to web application root path</param>
		public void Delete(string path)
		{
			if (base.CheckRight)
			{
				ValidateRight("Delete", Guid.Empty);
			}
			path = Manager.MapPath(path);
			if (Directory.Exists(path))
			{
				Manager.DeleteFolder(path, true);
			}
			else if (File.Exists(path))
			{
				File.Delete(path);
			}
			else
			{
				throw new Exception("lang_file_or_folder_not_exist");
			}
		}
		/// <summary>
		/// Rename a file or folder
		/// </summary>
		/// <param name="from">current path relative to web application root path</param>
		/// <param name="to">new path relative to web application root path</param>
		public void Rename(string from, string to)
		{
			if (base.CheckRight)
			{
				ValidateRight("Rename", Guid.Empty);
			}
			from = Manager.MapPath(from);
			if (Directory.Exists(from))
			{
				to = Manager.MapPath(to);
				if (Directory.Exists(to))
				{
					throw new Exception("lang_target_folder_already_exist");
				}
				Directory.Move(from, to);
			}
			else if (File.Exists(from))
			{
				to = Manager.MapPath(to);
				if (File.Exists(to))
				{
					throw new Exception("lang_target_file_already_exist");
				}
				File.Move(from, to);
			}
			else
			{
				throw new Exception("lang_source_file_or_folder_not_exist");
			}
		}
		/// <summary>
		/// Move file or folder
		/// </summary>
		/// <param name="from">current path relative to web application root path</param>
		/// <param name="to">new path relative to web application root path</param>
		public void Move(string from, string to)
		{
			if (base.CheckRight)
			{
				ValidateRight("Move", Guid.Empty);
			}
			from = Manager.MapPath(from);
			if (Directory.Exists(from))
			{
				to = Manager.MapPath(to);
				if (Directory.Exists(to))
				{
					throw new Exception("lang_target_folder_already_exist");
				}
				Directory.Move(from, to);
			}
			else if (File.Exists(from))
			{
				to = Manager.MapPath(to);
				if (File.Exists(to))
				{
					throw new Exception("lang_target_file_already_exist");
				}
				File.Move(from, to);
			}
			else
			{
				throw new Exception("lang_source_file_or_folder_not_exist");
			}
			
		}
		/// <summary>
		/// Copy file or folder
		/// </summary>
		/// <param name="from">current path relative to web application root path</param>
		/// <param name="to">new path relative to web application root path</param>
		public void Copy(string from, string to)
		{
			if (base.CheckRight)
			{
				ValidateRight("Copy", Guid.Empty);
			}
			from = Manager.MapPath(from);
			if (Directory.Exists(from))
			{
				to = Manager.MapPath(to);
				if (Directory.Exists(to))
				{
					throw new Exception("lang_target_folder_already_exist");
				}
				Manager.MakeSureFolderExist(to);
				CopyFolder(from, to);
			}
			else if (File.Exists(from))
			{
				to = Manager.MapPath(to);
				if (File.Exists(to))
				{
					throw new Exception("lang_target_file_already_exist");
				}
				Manager.MakeSureFolderExist(Path.GetDirectoryName(to));
				File.Copy(from, to);
			}
			else
			{
				throw new Exception("lang_source_file_or_folder_not_exist");
			}
			
		}
		/// <summary>
		/// Zip file or folder
		/// </summary>
		/// <param name="from">the file or folder to be archived relative to web application root path</param>
		/// <param name="to">the target archive path relative to web application root path</param>
		public void Zip(string from, string to)
		{
			if (base.CheckRight)
			{
				ValidateRight("Zip", Guid.Empty);
			}
			to = Manager.MapPath(to);
			if (File.Exists(to))
			{
				throw new Exception("lang_target_file_already_exist");
			}
			from = Manager.MapPath(from);
			if (Directory.Exists(from))
			{
				FastZip fastZip = new FastZip();
				fastZip.CreateZip(to, from, true, string.Empty);
			}
			else if (File.Exists(from))
			{
				FileStream targetFileStream = File.Create(to);
				ZipOutputStream zipOutputStream = new ZipOutputStream(targetFileStream);
				FileStream sourceFileStream = new FileStream(from, FileMode.Open, FileAccess.Read);
				ZipEntry zipEntry = new ZipEntry(Path.GetFileName(from));
				zipOutputStream.PutNextEntry(zipEntry);
				byte[] buffer = new byte[2048];
				int sourceBytes;
				do
				{
					sourceBytes = sourceFileStream.Read(buffer, 0, buffer.Length);
					if (sourceBytes != 0)
						zipOutputStream.Write(buffer, 0, sourceBytes);
				} while (sourceBytes >= buffer.Length);
				zipOutputStream.Finish();
				zipOutputStream.Close();
				sourceFileStream.Close();
			}
			else
			{
				throw new Exception("lang_source_file_or_folder_not_exist");
			}
			
		}
		/// <summary>
		/// UnZip file or folder
		/// </summary>
		/// <param name="from">the file or folder to be unarchived relative to web application root path</param>
		/// <param name="to">the file or folder unarchived to relative to web application root path</param>
		public void UnZip(string from, string to)
		{
			if (base.CheckRight)
			{
				ValidateRight("UnZip", Guid.Empty);
			}
			from = Manager.MapPath(from);
			if (File.Exists(from))
			{
				to = Manager.MapPath(to);
				FastZip fastZip = new FastZip();
				fastZip.ExtractZip(from, to, string.Empty);
			}
			else
			{
				throw new Exception("lang_source_file_not_exist");
			}
			
		}
		
		/// <summary>
		/// Get records by condition
		/// </summary>
		/// <param name="page">current page</param>
		/// <param name="pageSize">page size</param>
		/// <param name="condition">query condition</param>
		/// <param name="sort">sort descriptor</param>
		/// <returns>DataTable that contains recordset</returns>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			if (base.CheckRight)
			{
				ValidateRight("List", Guid.Empty);
			}
			DataTable ret = new DataTable();
			ret.Columns.Add("P1810_41_340", typeof(string));
			ret.Columns.Add("P1810_41_341", typeof(string));
			ret.Columns.Add("P1810_41_342", typeof(bool));
			ret.Columns.Add("P1810_41_343", typeof(string));
			ret.Columns.Add("P1810_41_344", typeof(long));
			ret.Columns.Add("P1810_41_345", typeof(DateTime));
			ret.Columns.Add("P1810_41_346", typeof(DateTime));
			ret.Columns.Add("P1810_41_347", typeof(string));
			Dictionary<string, string> dicCondition = null;
			if (condition != null)
			{
				dicCondition = new Dictionary<string, string>();
				string[] tmp = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string cond in tmp)
				{
					string[] tmp2 = cond.Split('=');
					if (tmp2[0] == "P1810_41_340")
					{
						dicCondition[tmp2[0]] = tmp2[1].Trim(new char[] { '\'', '"' });
					}
					else
					{
						dicCondition[tmp2[0]] = tmp2[1];
					}
				}
			}
			string subFolderPath = string.Empty;
			if (dicCondition != null && dicCondition.ContainsKey("P1810_41_340"))
			{
				subFolderPath = dicCondition["P1810_41_340"].ToString().TrimEnd(new char[] { '/' }) + "/";
			}
			else
			{
				subFolderPath = Manager.GetWebPath();
			}
			string path = Manager.MapPath(subFolderPath);
			if (!Directory.Exists(path))
			{
				return ret;
			}
			int rows = 0;
			int count = 0;
			int si = (page - 1) * pageSize;
			//save folder info
			string[] subFolders = Directory.GetDirectories(path, "*", SearchOption.TopDirectoryOnly);
			foreach (string subFolder in subFolders)
			{
				if (pageSize != -1)
				{
					if (count < si)
					{
						count++;
						continue;
					}
					else if (rows == pageSize)
					{
						break;
					}
				}
				
				
				string relativeName = subFolder.Substring(path.Length);
				if (dicCondition != null)
				{
					if (dicCondition.ContainsKey("P1810_41_341") && !relativeName.Contains(dicCondition["P1810_41_341"].ToString()))
					{
						continue;
					}
				}
				DataRow newRow = ret.NewRow();
				newRow["P1810_41_340"] = subFolderPath;
				newRow["P1810_41_341"] = relativeName;
				newRow["P1810_41_342"] = true;
				newRow["P1810_41_343"] = string.Empty;
				newRow["P1810_41_344"] = 0;
				newRow["P1810_41_345"] = Directory.GetCreationTime(subFolder);
				newRow["P1810_41_346"] = Directory.GetLastWriteTime(subFolder);
				newRow["P1810_41_347"] = "d";
				ret.Rows.Add(newRow);
				rows++;
			}
			//save files info
			string[] files = Directory.GetFiles(path);
			foreach (string file in files)
			{
				if (pageSize != -1)
				{
					if (count < si)
					{
						count++;
						continue;
					}
					else if (rows == pageSize)
					{
						break;
					}
				}
				string relativeName = file.Substring(path.Length);
				if (dicCondition != null)
				{
					if (dicCondition.ContainsKey("P1810_41_341") && !relativeName.Contains(dicCondition["P1810_41_341"].ToString()))
					{
						continue;
					}
				}
				FileInfo fileInfo = new FileInfo(file);
				DataRow newRow = ret.NewRow();
				newRow["P1810_41_340"] = subFolderPath;
				newRow["P1810_41_341"] = relativeName;
				newRow["P1810_41_342"] = false;
				newRow["P1810_41_343"] = fileInfo.Extension;
				newRow["P1810_41_344"] = fileInfo.Length;
				newRow["P1810_41_345"] = fileInfo.CreationTime;
				newRow["P1810_41_346"] = fileInfo.LastWriteTime;
				string attributes = string.Empty;
				if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					attributes += "r";
				}
				if ((fileInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
				{
					attributes += "h";
				}
				if ((fileInfo.Attributes & FileAttributes.System) == FileAttributes.System)
				{
					attributes += "s";
				}
				if ((fileInfo.Attributes & FileAttributes.Archive) == FileAttributes.Archive)
				{
					attributes += "a";
				}
				if ((fileInfo.Attributes & FileAttributes.Compressed) == FileAttributes.Compressed)
				{
					attributes += "c";
				}
				newRow["P1810_41_347"] = attributes;
				ret.Rows.Add(newRow);
				rows++;
			}
			if (sort == null)
			{
				return ret;
			}
			DataRow[] rows2 = ret.Select(string.Empty, sort);
			DataTable sorted = ret.Clone();
			foreach (DataRow row in rows2)
			{
				sorted.ImportRow(row);
			}
			return sorted;
		}
		/// <summary>
		/// Get records count by condition
		/// </summary>
		/// <param name="condition">query condition</param>
		/// <returns>records count</returns>
		public int GetRecordCount(string condition)
		{
			DataTable dt = List(-1, -1, condition, null);
			return dt.Rows.Count;
		}

		/// <summary>
		/// Upload to web application root path
		/// </summary>
		/// <param name="fieldName">form field name</param>
		/// <param name="uploadFile">file path getten from web request context</param>
		/// <param name="isLast">indicate whether this is the last file in one upload request</param>
		public void Upload(string fieldName, ref string uploadFile, bool isLast)
		{
			if (base.CheckRight)
			{
				ValidateRight("Upload", Guid.Empty);
			}
			HttpRequest request = HttpContext.Current.Request;
			if (!isLast)
			{
				string folder = request.QueryString["Folder"];
				if (!Directory.Exists(Manager.MapPath(folder)))
				{
					Manager.MakeSureFolderExist(Manager.MapPath(folder));
				}
				if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
				{
					uploadFile = Path.Combine(folder, DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile));
				}
				else
				{
					uploadFile = Path.Combine(folder , Path.GetFileName(uploadFile));
				}
			}
			else if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
			{
				if ("|.jpg|.jpeg|.gif|.png|.bmp|".Contains(Path.GetExtension(uploadFile).ToLower()))
				{
					Manager.AddWaterMark(Manager.MapPath(uploadFile), base.Lang);
				}
			}
		}
		/// <summary>
		/// copy a folder to a new folder
		/// </summary>
		/// <param name="src">the folder to be copied</param>
		/// <param name="dest">new folder path</param>
		public void CopyFolder(string src, string dest)
		{
			if (!src.EndsWith("\\"))
				src += "\\";
			if (!dest.EndsWith("\\"))
				dest += "\\";
			string[] files = Directory.GetFiles(src, "*", SearchOption.TopDirectoryOnly);
			foreach (string file in files)
			{
				File.Copy(file, dest + file.Substring(src.Length));
			}
			string[] directories = Directory.GetDirectories(src, "*", SearchOption.TopDirectoryOnly);
			foreach (string directory in directories)
			{
				string subDir = dest + directory.Substring(src.Length);
				if (!Directory.Exists(subDir))
				{
					Manager.MakeSureFolderExist(subDir);
				}
				CopyFolder(directory, subDir);
			}
		}
		/// <summary>
		/// count a folder size
		/// </summary>
		/// <param name="path">the folder path to be counted</param>
		/// <returns>the folder's total size</returns>
		public long GetFolderSize(string path)
		{
			long folderSize = 0;
			DirectoryInfo dirInfo = new DirectoryInfo(path);
			FileInfo[] fileInfos = dirInfo.GetFiles("*", SearchOption.TopDirectoryOnly);
			foreach (FileInfo fileInfo in fileInfos)
			{
				folderSize += fileInfo.Length;
			}

			string[] directories = Directory.GetDirectories(path, "*", SearchOption.TopDirectoryOnly);
			foreach (string directory in directories)
			{
				folderSize += GetFolderSize(directory);
			}
			return folderSize;
		}
		#endregion
		#region IObject Members

		IManager IObject.Manager
		{
			get
			{
				return base.Manager;
			}
			set
			{
				base.Manager = value;
			}
		}

		#endregion
	}
}
