namespace Matrix.Shared.Utility 
{

    using System;
        using System.Linq;
    using System.IO;

    /// <summary>   File properties   </summary>
    public class CrossFileInfo
    {
        /// <summary>   The full path   </summary>
        /// <value> The full path of the    </value>
        public string FullPath { get; private set; }
        /// <summary>   The root folder path    </summary>
        /// <value> The directory path  </value>
        public string DirectoryPath { get; private set; }
        /// <summary>   The name   </summary>
        /// <value> The name   </value>
        public string Name { get; private set; }
        /// <summary>   The display name that can be different from Name    </summary>
        public string DisplayName { get; private set; }
        /// <summary>   The extension  </summary>
        /// <value> The extension  </value>
        public string Extension { get; private set; }
        /// <summary>   Get the date of creation as date with offest (timezone)   </summary>
        /// <value> The creation date offset    </value>
        public DateTimeOffset CreationDateOffset { get; private set; }
        /// <summary>   Get the date of creation as date (without timezone offset)  </summary>
        /// <value> The creation date.  </value>
        public DateTime CreationDate => CreationDateOffset.DateTime;
        /// <summary>   Length of the file  </summary>
        /// <value> The length  </value>
        public long Length { get; private set; }
        /// <summary>   Full stream data of the file    </summary>
        /// <value> The file stream </value>
        public System.IO.Stream FileStream { get; private set; }
        /// <summary>   Cross file properties  </summary>
        /// <value> The properties  </value>
        public CrossFileProperties Properties { get; private set; }

        /// <summary>   Initializes a new instance of the <see cref=" CrossFileInfo"/> class. </summary>
        public CrossFileInfo() { }

        /// <summary>   Initializes a new instance of the <see cref="CrossFileInfo"/> class. </summary>
        /// <param name="fullPath">             (Optional) The full path of the </param>
        /// <param name="rootPath">             (Optional) The directory path </param>
        /// <param name="name">                 (Optional) The name </param>
        /// <param name="displayName">          (Optional) The display name </param>
        /// <param name="extension">            (Optional) The extension </param>
        /// <param name="creationDateOffset">   (Optional) The creation date offset </param>
        /// <param name="length">               (Optional) The length </param>
        /// <param name="fileStream">           (Optional) The file stream </param>
        /// <param name="properties">           (Optional) The properties </param>
        public CrossFileInfo(string fullPath = null, string rootPath = null, string name = null, string displayName = null,
            string extension = null, DateTimeOffset creationDateOffset = default, long length = 0,
            System.IO.Stream fileStream = null, CrossFileProperties properties = null)
        {
            this.FullPath = fullPath;
            this.DirectoryPath = rootPath;
            this.Name = name;
            this.DisplayName = displayName;
            this.Extension = extension;
            this.CreationDateOffset = creationDateOffset;
            this.Length = length;
            this.FileStream = fileStream;
            this.Properties = properties;
        }

        /// <summary>   Initializes a new instance of the <see cref="CrossFileInfo"/> class. </summary>
        /// <param name="fullPath">             (Optional) The full path of the </param>
        /// <param name="creationDateOffset">   (Optional) The creation date offset </param>
        /// <param name="length">               (Optional) The length </param>
        /// <param name="fileStream">           (Optional) The file stream </param>
        /// <param name="properties">           (Optional) The properties </param>
        public CrossFileInfo(string fullPath = null, DateTimeOffset creationDateOffset = default, long length = 0,
            System.IO.Stream fileStream = null, CrossFileProperties properties = null)
        {
            FullPath = fullPath;
            CreationDateOffset = creationDateOffset;
            Length = length;
            FileStream = fileStream;
            Properties = properties;
            if (string.IsNullOrWhiteSpace(FullPath))
                return;
            Name = System.IO.Path.GetFileName(FullPath);
            int nameLen = Name.Length;
            string[] nameArray = Name.Split('.');
            int naLen = nameArray.Length;
            int extensionIndex = naLen > 1 ? nameLen - nameArray[naLen - 1].Length - 1 : nameLen;
            Extension = Name.Substring(extensionIndex);
            DisplayName = Name.Substring(0, extensionIndex);
            DirectoryPath = System.IO.Path.GetDirectoryName(FullPath);
        }
        private void SetNull()
        { 
         var allProps = GetType().GetProperties();
            foreach (System.Reflection.PropertyInfo pro in allProps)
            {
                pro.SetValue(this, null);
            }
        }

    }

    /// <summary>   Cross file properties  </summary>
    public class CrossFileProperties
    {
        /// <summary>   Initializes a new instance of the <see cref="CrossFileProperties"/> class. </summary>
        public CrossFileProperties() { }
    }

    /// <summary>   Cross music file properties   </summary>
    public class CrossMusicFileProperties : CrossFileProperties
    {
        /// <summary>   Gets the title   </summary>
        /// <value> The title   </value>
        public string Title { get; private set; }
        /// <summary>   Gets the artist. </summary>
        /// <value> The artist.  </value>
        public string Artist { get; private set; }
        /// <summary>   Gets the duration    </summary>
        /// <value> The duration    </value>
        public TimeSpan Duration { get; private set; }
        /// <summary>   Initializes a new instance of the <see cref="CrossMusicFileProperties"/> class. </summary>
        /// <param name="title">    The title   </param>
        /// <param name="artist">   The artist. </param>
        /// <param name="duration"> The duration    </param>
        public CrossMusicFileProperties(string title, string artist, TimeSpan duration)
        {
            Title = title;
            Artist = artist;
            Duration = duration;
        }
    }
    /// <summary>   Cross video file properties  </summary>
    public class CrossVideoFileProperties : CrossFileProperties
    {
        /// <summary>   Gets the bitrate    </summary>
        /// <value> The bitrate </value>
        public double Bitrate { get; private set; }
        /// <summary>   Gets the height </summary>
        /// <value> The height  </value>
        public double Height { get; private set; }
        /// <summary>   Gets the width  </summary>
        /// <value> The width   </value>
        public double Width { get; private set; }
        /// <summary>   Gets the duration    </summary>
        /// <value> The duration    </value>
        public TimeSpan Duration { get; private set; }
        /// <summary>   Initializes a new instance of the <see cref="CrossVideoFileProperties"/> class. </summary>
        /// <param name="bitrate">  The bitrate </param>
        /// <param name="height">   The height  </param>
        /// <param name="width">    The width   </param>
        /// <param name="duration"> The duration    </param>
        public CrossVideoFileProperties(double bitrate, double height, double width, TimeSpan duration)
        {
            Bitrate = bitrate;
            Height = height;
            Width = width;
            Duration = duration;
        }
    }
    /// <summary>   Cross image file properties  </summary>
    public class CrossImageFileProperties : CrossFileProperties
    {
        /// <summary>   Gets the width  </summary>
        /// <value> The width   </value>
        public double Width { get; private set; }
        /// <summary>   Gets the height </summary>
        /// <value> The height  </value>
        public double Height { get; private set; }
        /// <summary>   Initializes a new instance of the <see cref="CrossImageFileProperties"/> class. </summary>
        /// <param name="width">    The width   </param>
        /// <param name="height">   The height  </param>
        public CrossImageFileProperties(double width, double height)
        {
            Width = width;
            Height = height;
        }
    }
}
