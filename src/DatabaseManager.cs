/*
 * Keeps a folder of face JPEGs and an LBPH recognizer trained on them. The constructor creates the
 * folder if needed, loads every .jpg as a 100x100 grayscale image with its own label and a name,
 * and trains once. AddFace saves a new image, appends it under the next label and retrains.
 * RecognizeFace resizes a crop to the same size and maps the predicted label back to a name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using OpenCvSharp;
using OpenCvSharp.Face;

namespace FaceRecognitionProject;

public class DatabaseManager
{
    private readonly string _databasePath;
    private List<Mat> _faceImages;
    private List<int> _faceLabels;
    private Dictionary<int, string> _labelNames;
    private LBPHFaceRecognizer _recognizer;

    public DatabaseManager(string databasePath)
    {
        _databasePath = databasePath;

        if (!Directory.Exists(_databasePath))
        {
            Directory.CreateDirectory(_databasePath);
        }

        _faceImages = new List<Mat>();
        _faceLabels = new List<int>();
        _labelNames = new Dictionary<int, string>();
        // With the threshold at double.MaxValue, no prediction is turned into -1 for being too far
        // from the training set, so filtering by score is left to the callers.
        _recognizer = LBPHFaceRecognizer.Create(
            radius: 1,      
            neighbors: 8,   
            gridX: 8,       
            gridY: 8,       
            threshold: double.MaxValue
        );

        LoadFacesFromDatabase();
    }

    public (string name, double confidence) RecognizeFace(Mat faceImage)
    {
        if (_faceImages.Count == 0)
        {
            return ("No faces in database", 0);
        }

        // Ensure the face image is the correct size for the model
        Cv2.Resize(faceImage, faceImage, new Size(100, 100));

        _recognizer.Predict(faceImage, out int label, out double confidence);

        Console.WriteLine($"Prediction: Label={label}, Confidence={confidence}");

        // LBPH returns a distance where lower means closer, and subtracting it from 100 gives a
        // score where higher is better: a distance of 35 gives 65, and a distance of 120 gives
        // -20.
        confidence = 100 - confidence;

        if (label != -1)
        {
            return (_labelNames[label], confidence);
        }
        else
        {
            return ("Unknown", confidence);
        }
    }

    private void LoadFacesFromDatabase()
    {
        // Labels count up from 0 in the order Directory.GetFiles returns the files, so each label
        // equals its index in both lists.
        int label = 0;
        foreach (string file in Directory.GetFiles(_databasePath, "*.jpg"))
        {
            Mat faceImage = Cv2.ImRead(file, ImreadModes.Grayscale);
            Cv2.Resize(faceImage, faceImage, new Size(100, 100));
            _faceImages.Add(faceImage);
            _faceLabels.Add(label);
            // The name is the file name up to the last underscore, where AddFace appends the GUID,
            // so "Ann_x.jpg" and "Ann_y.jpg" both map to "Ann" under different labels.
            string fileName = Path.GetFileNameWithoutExtension(file);
            _labelNames[label] = fileName.Contains("_") ? fileName.Substring(0, fileName.LastIndexOf('_')) : fileName;
            label++;
            Console.WriteLine("Loaded face: " + _labelNames[label - 1]);
        }

        if (_faceImages.Count > 0)
        {
            _recognizer.Train(_faceImages, _faceLabels);
            Console.WriteLine($"Trained recognizer with {_faceImages.Count} faces");
        }
        else
        {
            Console.WriteLine("No faces found in the database");
        }
    }

    public void AddFace(string name, Mat faceImage)
    {
        // Ensure the face image is the correct size for the model
        Cv2.Resize(faceImage, faceImage, new Size(100, 100));

        string filename = $"{name}_{Guid.NewGuid()}.jpg";
        string filepath = Path.Combine(_databasePath, filename);
        Cv2.ImWrite(filepath, faceImage);

        // The next label is the current count, which keeps each label equal to its list index and
        // carries on the numbering from the loaded files.
        int label = _faceLabels.Count;
        // A clone is stored because callers may dispose the Mat they passed in once this returns.
        _faceImages.Add(faceImage.Clone());
        _faceLabels.Add(label);
        _labelNames[label] = name;

        if (_faceImages.Count > 0)
        {
            // Training runs again on the whole list each time, so its cost grows with the number
            // of stored faces.
            _recognizer.Train(_faceImages, _faceLabels);
        }
    }
}
