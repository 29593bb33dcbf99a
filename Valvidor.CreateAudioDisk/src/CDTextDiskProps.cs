/*
 * Holds the disk-level CD-Text values of an audio disk as seven properties, six text values and
 * one genre, each a plain getter and setter over its own field. The System.ComponentModel
 * attributes give each property a description and a type converter, so component-model tools such
 * as a property grid can show and edit them. The constructor creates the six text objects up
 * front.
 */
using System.ComponentModel;

namespace Valvidor.CreateAudioDisk
{
    class CDTextDiskProps
    {
        private Valvidor.Burner.CDTextDataString m_title;
        /// <summary>
        /// Description supplies the help text shown for the property, and TypeConverter names the
        /// class that turns the value to and from its displayed form; each of the six text
        /// properties carries this same pair.
        /// </summary>
        [Description("The title of this disk")]
        [TypeConverter(typeof(Valvidor.CreateAudioDisk.CDTextDataStringConverter))]
        public Valvidor.Burner.CDTextDataString Title
        {
            get { return m_title; }
            set { m_title = value; }
        }

        private Valvidor.Burner.CDTextDataString m_performer;
        [TypeConverter(typeof(Valvidor.CreateAudioDisk.CDTextDataStringConverter))]
        [Description("The artist that performed this disk")]
        public Valvidor.Burner.CDTextDataString Performer
        {
            get { return m_performer; }
            set { m_performer = value; }
        }

        private Valvidor.Burner.CDTextDataString m_songwriter;
        [TypeConverter(typeof(Valvidor.CreateAudioDisk.CDTextDataStringConverter))]
        [Description("The songwriter for this disk")]
        public Valvidor.Burner.CDTextDataString Songwriter
        {
            get { return m_songwriter; }
            set { m_songwriter = value; }
        }

        private Valvidor.Burner.CDTextDataString m_composer;
        [TypeConverter(typeof(Valvidor.CreateAudioDisk.CDTextDataStringConverter))]
        [Description("The composer for this disk")]
        public Valvidor.Burner.CDTextDataString Composer
        {
            get { return m_composer; }
            set { m_composer = value; }
        }

        private Valvidor.Burner.CDTextDataString m_arranger;
        [TypeConverter(typeof(Valvidor.CreateAudioDisk.CDTextDataStringConverter))]
        [Description("The arranger for this disk")]
        public Valvidor.Burner.CDTextDataString Arranger
        {
            get { return m_arranger; }
            set { m_arranger = value; }
        }

        private Valvidor.Burner.CDTextDataString m_message;
        [TypeConverter(typeof(Valvidor.CreateAudioDisk.CDTextDataStringConverter))]
        [Description("A message associated with this track")]
        public Valvidor.Burner.CDTextDataString Message
        {
            get { return m_message; }
            set { m_message = value; }
        }

        /// <summary>
        /// Genre is the only property with its own data type and converter,
        /// CDTextDataGenreConverter, instead of the string converter the other properties share.
        /// </summary>
        private Valvidor.Burner.CDTextDataGenre m_genre;
        [TypeConverter(typeof(Valvidor.CreateAudioDisk.CDTextDataGenreConverter))]
        [Description("The genre for this disk")]
        public Valvidor.Burner.CDTextDataGenre Genre
        {
            get { return m_genre; }
            set { m_genre = value; }
        }

        /// <summary>
        /// Only the six text fields are created here; m_genre keeps its default value until Genre
        /// is set.
        /// </summary>
        public CDTextDiskProps()
        {
            m_arranger = new Valvidor.Burner.CDTextDataString();
            m_composer = new Valvidor.Burner.CDTextDataString();
            m_message = new Valvidor.Burner.CDTextDataString();
            m_performer = new Valvidor.Burner.CDTextDataString();
            m_songwriter = new Valvidor.Burner.CDTextDataString();
            m_title = new Valvidor.Burner.CDTextDataString();
        }
    }
}
